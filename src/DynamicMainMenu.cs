/*
 * Instantiates one main menu prefab on Awake, chosen by GameManager flags. Demo is checked before
 * prologue, so demo wins if both flags are set.
 */
using UnityEngine;

public class DynamicMainMenu : MonoBehaviour
{
    [SerializeField] private GameObject _fullMenuPrefab;
    [SerializeField] private GameObject _demoMenuPrefab;
    [SerializeField] private GameObject _prologueMenuPrefab;

    private void Awake()
    {
        Instantiate(GetMenuPrefab());
    }

    private GameObject GetMenuPrefab()
    {
        if (GameManager.isDemo)
        {
            return _demoMenuPrefab;
        }
        else if (GameManager.isPrologue)
        {
            return _prologueMenuPrefab;
        }
        else
        {
            return _fullMenuPrefab;
        }
    }
}
