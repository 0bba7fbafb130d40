/*
 * Checks which edition BuildSettings reports. With no build data it must fall back to the full
 * edition, with a NONE achievements platform and version 0.1. With a BuildData.bytes written by
 * BinaryFormatter under a Resources folder, it must load that file's edition and version. The
 * second test reaches the game's non-public BuildData, BuildType, Version and GetBuildData through
 * reflection, so renaming any of them, or changing the constructor's parameters, breaks the test
 * at run time rather than at compile time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using LORBEVEL;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BuildSettingsTests : GameTest
    {
        private static readonly Assembly GameAssembly = typeof(BuildSettings).Assembly;

        [Fact]
        public void WithoutBuildDataTheFullEditionAndItsDefaultsApply()
        {
            Assert.True(BuildSettings.IsFull);
            Assert.False(BuildSettings.IsDemo || BuildSettings.IsPrologue);
            Assert.Equal(AchievementsBuildPlatform.NONE, BuildSettings.AchievementsPlatform);
            var version = typeof(BuildSettings).GetProperty("Version", BindingFlags.Static | BindingFlags.NonPublic);
            Assert.Equal("0.1", version.GetValue(null));
        }

        [Fact]
        public void ABuildDataResourceWrittenWithBinaryFormatterGivesItsEdition()
        {
            // The static constructor reads the shipped data folder first, as the game's start does.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(BuildSettings).TypeHandle);
            var dataType = GameAssembly.GetType("LORBEVEL.BuildData");
            var buildType = GameAssembly.GetType("LORBEVEL.BuildType");
            // The four strings go to BuildData's non-public constructor in parameter order; the
            // third, "2.0", is the one read back later as Version.
            var data = Activator.CreateInstance(dataType, BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { "Studio", "Game", "2.0", "/builds" }, null);
            dataType.GetField("BuildType").SetValue(data, Enum.Parse(buildType, "Demo"));

            string root = Path.Combine(dataPath, "Resources");
            Directory.CreateDirectory(root);
            using (var file = File.Create(Path.Combine(root, "BuildData.bytes")))
                new BinaryFormatter().Serialize(file, data);
            // Resources.root must point at the new folder before GetBuildData runs, so that the
            // loader finds the file just written.
            Resources.root = root;

            // The static constructor runs once a process: call the loader it uses.
            var loaded = typeof(BuildSettings).GetMethod("GetBuildData", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

            Assert.Equal("Demo", dataType.GetField("BuildType").GetValue(loaded).ToString());
            Assert.Equal("2.0", dataType.GetField("Version").GetValue(loaded));
        }
    }
}
