/*
 * Boots the first scene, runs until the main menu is active within 600 steps, then checks that
 * startup loaded game data, configs, profiles and managers without exceptions. The save is written
 * under "Profile3" and expected back as profile index 2.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void TheSplashSceneLeadsToTheMainMenuWithTheGameDataLoaded()
        {
            // Written before booting so startup loading finds the save.
            string saveFolder = Path.Combine(dataPath, "Profile3");
            Directory.CreateDirectory(saveFolder);
            using (var file = File.Create(Path.Combine(saveFolder, "Save.dat")))
                new BinaryFormatter().Serialize(file, new ProfileData { artifactsCount = 7 });
            SceneManager.RegisterScene(FirstScene.Name, FirstScene.Build);

            Engine.Boot(FirstScene.Name);
            // Returns false if the menu never becomes active within the limit.
            bool reached = Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 600);

            Assert.True(reached);
            Assert.Empty(Engine.exceptions);
            Assert.Equal(GameData.FallbackLevelIndex, GameManager.currentLevelConfig.levelIndex);
            Assert.True(GameManager.IsLevelConfigExists(1));
            Assert.NotNull(GameManager.GetResourceConfig(ResourceType.Artifact));
            Assert.True(GameData.IsProfileExists(2));
            // Selecting profile 2 makes artifactsCount read the saved 7.
            GameData.profileIndex = 2;
            Assert.Equal(7, GameData.artifactsCount);
            BuildingConfig[] buildings = null;
            // Starts null; the call fills the array through the reference.
            GameManager.InitializeBuildingConfigs(ref buildings);
            Assert.NotEmpty(buildings);
            Assert.NotNull(GameManager.instance);
            Assert.NotNull(LoadingManager.instance);
        }
    }
}
