/*
 * Singleton that lives across scene loads; a later copy destroys itself. When Steam is
 * initialized, it listens for overlay activation and raises GameManager's focus-lost event when
 * the overlay opens during play. Achievement and stat calls pass through to Achievements, and a
 * stat reset runs only while Steam is initialized.
 */
using Steamworks;
using UnityEngine;

public class SteamAchievementsManager : MonoBehaviour
{
    public static SteamAchievementsManager instance { get; private set; }

    private Steamworks.Callback<GameOverlayActivated_t> _onGameOverlayActivated;

    private const byte OverlayOn = 1;

    private void Awake()
    {
        // DontDestroyOnLoad works only on root objects, so the object is detached first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
        if (instance)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }


    private void Start()
    {
        if (!SteamManager.Initialized) return;

        _onGameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t callback)
    {
        if (!GameManager.isPlay) return;
        // Only the overlay opening counts. Closing it raises nothing, so resuming is left to the
        // menus.
        if (callback.m_bActive == OverlayOn) GameManager.InvokeFocusLostEvent();
    }

    public static void SetAchievement(AchievementType type) => Achievements.SetAchievement(type);
    public static void ModifyStat(StatType type, int valueToAdd = 1) => Achievements.ModifyStat(type, valueToAdd);
    public static void ResetAllStats()
    {
        if(SteamManager.Initialized) SteamUserStats.ResetAllStats(true);
    }
}
