using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// The start. Plays Unity's part: registers the first scene, loads it and runs frames at 60 per second, printing
    /// what the game logs and each scene change, until the main menu is the active scene.
    /// Usage: dotnet run --project example [persistent data folder]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 0)
                Application.persistentDataPath = args[0];
            Console.WriteLine("Persistent data: " + Application.persistentDataPath);

            SceneManager.RegisterScene(FirstScene.Name, FirstScene.Build);
            SceneManager.activeSceneChanged += (from, to) => Console.WriteLine($"[frame {Time.frameCount}, {Time.unscaledTime:0.00} s] scene: {to.name}");
            GameManager.onInitlization += version => Console.WriteLine("Game version " + version);

            Engine.Boot(FirstScene.Name);
            Console.WriteLine($"Levels: {GameManager.currentLevelConfig.sceneName} (index {GameManager.currentLevelConfig.levelIndex}) is the start config; profiles read: {Enumerable.Range(0, GameData.ProfileCount).Count(GameData.IsProfileExists)}");

            bool reached = Engine.RunUntil(() => SceneManager.GetActiveScene().name == SceneName.MainMenu.ToString(), 60 * 30);
            Console.WriteLine(reached ? "Main menu reached." : "The main menu was not reached.");
            return reached && Engine.exceptions.Count == 0 ? 0 : 1;
        }
    }
}
