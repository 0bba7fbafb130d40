using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The objects of the game's first scene, built as the scene holds them: the global managers that persist across
    /// scenes, the loading fade and the splash screen that starts the way to the main menu.
    /// </summary>
    public static class FirstScene
    {
        public const string Name = "Splash";

        public static void Build()
        {
            BuildManagers();
            SceneData.Add<Splash>("Splash");
        }

        /// <summary>The persistent managers of the first scene, without the splash screen that leads on.</summary>
        public static void BuildManagers()
        {
            var gameManager = SceneData.Add<GameManager>("GameManager");
            SceneData.Set(gameManager, "_gameSettings", Resources.Load<GameSettings>("GameSettings"));
            SceneData.Set(gameManager, "_waveSpritesLibrary", Resources.Load<WaveSpritesLibrary>("Libraries/WaveSpritesLibrary"));
            SceneData.Set(gameManager, "_projectileSpritesLibrary", Resources.Load<PlayerProjectilesLibrary>("Libraries/PlayerProjectilesLibrary"));

            var loading = SceneData.Add<LoadingManager>("LoadingManager");
            var fade = SceneData.Add<Image>("Fade", loading.transform);
            fade.color = Color.black;
            fade.enabled = false;
            SceneData.Set(loading, "_fadeImage", fade);

            SceneData.Add<SteamManager>("SteamManager");
            SceneData.Add<SteamAchievementsManager>("SteamAchievementsManager");
            var audio = SceneData.Add<AudioManager>("AudioManager");
            SceneData.Set(audio, "_soundCurve", AnimationCurve.Linear(0f, 1f, 30f, 0f));
            SceneData.Set(audio, "_genericSource", SceneData.Add<AudioSource>("GenericSource", audio.transform));

            var music = SceneData.Add<MusicPlayer>("MusicPlayer");
            var composites = new MusicComposite[3];
            for (int i = 0; i < composites.Length; i++)
            {
                var source = SceneData.Add<AudioSource>(((MusicPlayer.Type)i).ToString(), music.transform);
                source.loop = true;
                composites[i] = new MusicComposite { source = source, maxVolume = 1f };
            }
            SceneData.Set(music, "_musicComposites", composites);
        }
    }
}
