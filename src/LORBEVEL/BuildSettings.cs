/*
 * Exposes the build configuration as static properties that read and write one shared BuildData
 * instance. That instance is loaded when the class is first used, by binary-deserializing the
 * bytes of the BuildData text asset from Resources. If any step fails, a default record is used
 * instead, and setters change only this in-memory instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace LORBEVEL
{
    public static class BuildSettings
    {
        /// <summary>
        /// Set by the static constructor; every property below reads or writes through it.
        /// </summary>
        private static BuildData _buildData;

        internal const string DefaultCompanyName = "Company Name";
        internal const string DefaultProductName = "Product Name";
        internal const string DefaultVersion = "0.1";
        internal const string DefaultBuildPath = "C:/Builds";

        internal static BuildType BuildType
        {
            get { return _buildData.BuildType; }
            set { _buildData.BuildType = value; }
        }

        public static AchievementsBuildPlatform AchievementsPlatform
        {
            get { return _buildData.AchievementsPlatform; }
            set { _buildData.AchievementsPlatform = value; }
        }

        internal static string CompanyName
        {
            get { return _buildData.CompanyName; }
            set { _buildData.CompanyName = value; }
        }

        internal static string ProductName
        {
            get { return _buildData.ProductName; }
            set { _buildData.ProductName = value; }
        }

        internal static string Version
        {
            get { return _buildData.Version; }
            set { _buildData.Version = value; }
        }

        internal static string BuildPath
        {
            get { return _buildData.BuildPath; }
            set { _buildData.BuildPath = value; }
        }

        internal static bool IsDebugBuild
        {
            get { return _buildData.IsDebugBuild; }
            set { _buildData.IsDebugBuild = value; }
        }

        /// <summary>
        /// Returns the stored list itself, so callers adding or removing scenes change the shared
        /// data.
        /// </summary>
        internal static List<BuildScene> AllScenes
        {
            get { return _buildData.AllScenes; }
        }

        /// <summary>
        /// IsFull, IsDemo and IsPrologue each compare the stored variant against one BuildType
        /// value.
        /// </summary>
        public static bool IsFull
        {
            get { return _buildData.BuildType == BuildType.Full; }
        }

        public static bool IsDemo
        {
            get { return _buildData.BuildType == BuildType.Demo; }
        }

        public static bool IsPrologue
        {
            get { return _buildData.BuildType == BuildType.Prologue; }
        }

        // ------------------------------------------------------------------------

        static BuildSettings()
        {
            // The runtime runs this once, before the first member access, so loading happens
            // lazily on first use.
            _buildData = GetBuildData();
        }

        // ------------------------------------------------------------------------

        private static BuildData GetBuildData()
        {
            try
            {
                // If the asset is missing, Resources.Load returns null and reading bytes throws,
                // which the catch below turns into defaults.
                using (var memoryStream = new MemoryStream(Resources.Load<TextAsset>("BuildData").bytes))
                {
                    return (BuildData)(new BinaryFormatter().Deserialize(memoryStream));
                }
            }
            catch
            {
                // Any exception, including a failed cast of the deserialized object, falls back to
                // a fresh record built from the Default constants.
                Debug.LogWarning(string.Format("{0}: Unable to load build data (default data has assinged)", typeof(BuildSettings)));
                return new BuildData(DefaultCompanyName, DefaultProductName, DefaultVersion, DefaultBuildPath);
            }
        }
    }
}
