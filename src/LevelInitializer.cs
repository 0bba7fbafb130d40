using UnityEngine;
using UnityEngine.Events;

public class LevelInitializer : MonoBehaviour
{
    [SerializeField]
    private GameObject _singlePlayerLevelRig;

    [SerializeField]
    private GameObject _multiplayerLevelRig;

    private void Awake()
    {
        // Spawns the multiplayer or single-player rig as a child, chosen by
        // GameManager.isMultiplayer.
        Instantiate(GameManager.isMultiplayer ? _multiplayerLevelRig : _singlePlayerLevelRig, transform);
    }
}
