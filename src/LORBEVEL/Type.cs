/*
 * Enums selecting the build variant and the achievements platform.
 */
using UnityEngine;

namespace LORBEVEL
{
    enum BuildType
    {
        Full,
        Demo,
        Prologue
    }

    public enum AchievementsBuildPlatform
    {
        NONE,
        Steam,
        Gog
    }
}
