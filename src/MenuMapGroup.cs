/*
 * Map groups add themselves to a static list in Awake, and each call to Initalize shows or hides
 * them by whether their level tile has been won in single player or multiplayer campaign progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuMapGroup : MonoBehaviour
{
    [SerializeField] private int _wonLevelToActivate = -1;

    private static List<MenuMapGroup> _all = new List<MenuMapGroup>();
    public static bool ForceUnlock { get; set; }

    private void Awake()
    {
        _all.Add(this);
    }

    private void OnDestroy()
    {
        _all.Remove(this);
    }

    public static void Initalize()
    {
        foreach (MenuMapGroup menuMapGroup in _all)
        {
            // The default of -1 means the group is never toggled here and keeps its scene state.
            if (menuMapGroup._wonLevelToActivate == -1)
            {
                continue;
            }
            // ForceUnlock shows every configured group whatever the progress.
            if (ForceUnlock)
            {
                menuMapGroup.gameObject.SetActive(true);
                continue;
            }

            if (!GameManager.isMultiplayer)
            {
                menuMapGroup.gameObject.SetActive(MenuMap.IsTileWon(menuMapGroup._wonLevelToActivate));
            }
            else
            {
                menuMapGroup.gameObject.SetActive(MultiplayerCampaignUI.IsTileWon(menuMapGroup._wonLevelToActivate));
            }
        }
    }
}
