// Engine stand-in: UnityEngine.Application. persistentDataPath and the data folder are settable by a host or a
// test (stand-in only); Quit and OpenURL are recorded rather than acted on.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer = 13,
    }

    public static class Application
    {
        private static string _persistentDataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static event Action<bool> focusChanged;

        /// <summary>Stand-in only: the URLs that OpenURL was asked to open, in order.</summary>
        public static readonly List<string> openedUrls = new List<string>();

        /// <summary>Stand-in only: true once Quit has been called.</summary>
        public static bool quitRequested { get; set; }

        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                    _persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GameStandIn");
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set { _persistentDataPath = value; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isFocused { get; private set; } = true;

        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static string version { get; set; } = "1.0";

        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            if (quitRequested)
                return;
            quitRequested = true;
            quitting?.Invoke();
            Engine.Broadcast("OnApplicationQuit");
        }

        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>Stand-in only: the window gains or loses focus; OnApplicationFocus goes to every active script.</summary>
        public static void SetFocus(bool focus)
        {
            isFocused = focus;
            focusChanged?.Invoke(focus);
            Engine.Broadcast("OnApplicationFocus", focus);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
