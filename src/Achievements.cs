using System;
using System.Linq;
using LORBEVEL;
using Steamworks;

/// <summary>
/// Platform achievements and stats. Reports reach Steam only while SteamManager is initialized and
/// every validator registered on AchievementsAndStatsStatusValidator returns true; otherwise they
/// are dropped, not queued. Achievement and stat names are the enum member names, e.g.
/// "BUILD_PRICKER" or "KILLED_MONSTERS_STAT", so they must match the names set up on Steam.
/// </summary>
public static class Achievements
{
    /// <summary>
    /// Each handler can veto reporting, e.g. GameManager allows it only in the full edition and
    /// outside multiplayer. With no handler registered reporting is allowed.
    /// </summary>
    public static event Func<bool> AchievementsAndStatsStatusValidator;

    /// <summary>
    /// The storefront this build was made for. Epic has no build setting, so it is never
    /// returned.
    /// </summary>
    public static Platform CurrentPlatform
    {
        get
        {
            switch (BuildSettings.AchievementsPlatform)
            {
                case AchievementsBuildPlatform.Steam:
                    return Platform.Steam;
                case AchievementsBuildPlatform.Gog:
                    return Platform.GOG;
                default:
                    return Platform.NONE;
            }
        }
    }

    private static bool isReportingAllowed => SteamManager.Initialized && AreAllValidatorsPassed();

    /// <summary>
    /// Unlocks the achievement and stores it at once. Setting one that is already unlocked
    /// changes nothing. NULL, the value of an unset field, is not reported.
    /// </summary>
    public static void SetAchievement(AchievementType type)
    {
        if (type == AchievementType.NULL) return;
        if (!isReportingAllowed) return;

        SteamUserStats.SetAchievement(type.ToString());
        SteamUserStats.StoreStats();
    }

    /// <summary>
    /// Adds valueToAdd to the stat's current value and stores it at once.
    /// </summary>
    public static void ModifyStat(StatType type, int valueToAdd)
    {
        if (!isReportingAllowed) return;

        string statName = type.ToString();
        SteamUserStats.GetStat(statName, out int currentValue);
        SteamUserStats.SetStat(statName, currentValue + valueToAdd);
        SteamUserStats.StoreStats();
    }

    private static bool AreAllValidatorsPassed()
    {
        if (AchievementsAndStatsStatusValidator == null) return true;

        // Every handler is asked; invoking the event itself would return only the last result.
        return AchievementsAndStatsStatusValidator.GetInvocationList().All(v => ((Func<bool>)v).Invoke());
    }
}
