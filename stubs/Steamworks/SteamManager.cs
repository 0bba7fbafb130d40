// Engine stand-in: SteamManager, the companion script of Steamworks.NET (global namespace). One persistent instance
// (DontDestroyOnLoad) initialises the Steam API in Awake, runs its callbacks each Update and shuts it down in
// OnDestroy. Reading Initialized when there is no instance creates one, as the script does.
using Steamworks;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    protected static SteamManager s_instance;

    protected bool m_bInitialized;

    protected static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
                return new GameObject("SteamManager").AddComponent<SteamManager>();
            return s_instance;
        }
    }

    public static bool Initialized
    {
        get { return Instance.m_bInitialized; }
    }

    protected virtual void Awake()
    {
        // Only one instance may exist; a later one removes itself.
        if (s_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid))
        {
            Application.Quit();
            return;
        }
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed.", this);
    }

    protected virtual void OnEnable()
    {
        if (s_instance == null)
            s_instance = this;
    }

    protected virtual void OnDestroy()
    {
        if (s_instance != this)
            return;
        s_instance = null;
        if (!m_bInitialized)
            return;
        SteamAPI.Shutdown();
    }

    protected virtual void Update()
    {
        if (!m_bInitialized)
            return;
        SteamAPI.RunCallbacks();
    }
}
