using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts on a fresh engine and its own persistent data folder, since the engine and the
    /// game's singletons are process-wide.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string dataPath;

        protected GameTest()
        {
            Engine.Reset();
            UnityEngine.InputSystem.InputSystem.ResetStandIn();
            Steamworks.SteamAPI.ResetStandIn();
            Debug.writeToConsole = false;
            dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            // The profiles read by an earlier start stay in memory for the whole process: each test starts with none.
            typeof(GameData).GetField("_profilesData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new ProfileData[GameData.ProfileCount]);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            Resources.root = null;
            Directory.Delete(dataPath, true);
        }
    }
}
