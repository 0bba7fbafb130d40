// Engine stand-in: SteamManager, the script of the Steamworks.NET package that a game keeps in its first scene (global
// namespace). That scene's SteamManager starts the Steam stand-in once, stays alive across scene loads and runs the
// Steam callbacks every frame; a second one removes itself.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager instance;

    private bool _isSteamStarted;

    /// <summary>True while the first scene's SteamManager lives and Steam started for it.</summary>
    public static bool Initialized
    {
        get { return instance != null && instance._isSteamStarted; }
    }

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        _isSteamStarted = SteamAPI.Init();
    }

    private void Update()
    {
        if (_isSteamStarted)
            SteamAPI.RunCallbacks();
    }
}
