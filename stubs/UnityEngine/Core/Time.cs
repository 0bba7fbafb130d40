// Engine stand-in: UnityEngine.Time, advanced by the stand-in's frame loop (Engine.RunFrame).
namespace UnityEngine
{
    public static class Time
    {
        private static float _timeScale = 1f;
        private static float _frameTime;
        private static float _frameDelta;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedTime { get; private set; }
        public static float fixedUnscaledTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static bool inFixedTimeStep { get; private set; }

        private static float _levelLoadTime;

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            // Grows only by each frame's dt, so it stays fixed within a frame and follows the
            // frame loop, unlike Unity, where realtimeSinceStartup reads the real clock at each
            // access.
            realtimeSinceStartup += dt;
            unscaledTime += dt;
            _frameDelta = Mathf.Min(dt, maximumDeltaTime) * _timeScale;
            deltaTime = _frameDelta;
            time += _frameDelta;
            _frameTime = time;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            fixedUnscaledTime += fixedDeltaTime;
            inFixedTimeStep = true;
            deltaTime = fixedDeltaTime;
            time = fixedTime;
        }

        internal static void EndFixedStep()
        {
            inFixedTimeStep = false;
            deltaTime = _frameDelta;
            time = _frameTime;
        }

        internal static void OnLevelLoaded()
        {
            _levelLoadTime = time;
        }

        internal static void Reset()
        {
            _timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = fixedTime = fixedUnscaledTime = 0f;
            _frameTime = _frameDelta = _levelLoadTime = 0f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
