/*
 * Serializable build configuration record that BuildSettings deserializes from a resource, or
 * constructs from default strings when loading fails.
 */
using System.Collections.Generic;

namespace LORBEVEL
{
    [System.Serializable]
    class BuildData
    {
        public BuildType BuildType;
        public AchievementsBuildPlatform AchievementsPlatform;
        public bool IsDebugBuild;
        public string CompanyName;
        public string ProductName;
        public string Version;
        public string BuildPath;
        public List<BuildScene> AllScenes;

        // ------------------------------------------------------------------------

        internal BuildData(string companyName, string productName, string version, string buildPath)
        {
            // Only the four strings come from the caller; everything else starts as a full,
            // non-debug build without achievements and with no scenes.
            BuildType = BuildType.Full;
            AchievementsPlatform = AchievementsBuildPlatform.NONE;
            IsDebugBuild = false;
            CompanyName = companyName;
            ProductName = productName;
            Version = version;
            BuildPath = buildPath;

            AllScenes = new List<BuildScene>();
        }
    }
}
