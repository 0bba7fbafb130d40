// Engine stand-in: Steamworks.NET (the C# wrapper of the Steamworks API) as the game calls it: SteamAPI, SteamUserStats
// with achievements and stats kept in memory, Callback<T>, GameOverlayActivated_t and AppId_t. The stand-in plays the
// Steam client's part, so SteamAPI.Init succeeds.
// Stand-in only: SteamAPI.Post<T>(T) queues a callback as the client would send it (delivered by SteamAPI.RunCallbacks,
// which SteamManager calls each frame); SteamUserStats.storedAchievements/storedStats show what StoreStats last sent;
// SteamAPI.ResetStandIn clears everything.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    [Serializable]
    public struct AppId_t : IEquatable<AppId_t>, IComparable<AppId_t>
    {
        public uint m_AppId;

        public bool Equals(AppId_t other)
        {
            return m_AppId == other.m_AppId;
        }

        public override bool Equals(object other)
        {
            return other is AppId_t a && Equals(a);
        }

        public override int GetHashCode()
        {
            return m_AppId.GetHashCode();
        }

        public int CompareTo(AppId_t other)
        {
            return m_AppId.CompareTo(other.m_AppId);
        }

        public override string ToString()
        {
            return m_AppId.ToString();
        }
    }

    /// <summary>Sent when the Steam overlay opens (m_bActive 1) or closes (0).</summary>
    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
        public bool m_bUserInitiated;
        public AppId_t m_nAppID;
    }

    public static class SteamAPI
    {
        private static readonly Queue<(Type Type, object Value)> _pending = new Queue<(Type, object)>();

        internal static bool initialized { get; private set; }

        public static bool Init()
        {
            initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            initialized = false;
            _pending.Clear();
        }

        /// <summary>Delivers the callbacks posted since the last call to the Callback objects registered for them.</summary>
        public static void RunCallbacks()
        {
            if (!initialized)
                return;
            int count = _pending.Count;
            for (int i = 0; i < count && _pending.Count > 0; i++)
            {
                var (type, value) = _pending.Dequeue();
                CallbackRegistry.Dispatch(type, value);
            }
        }

        /// <summary>Stand-in only: queues a callback as the Steam client would send it; RunCallbacks delivers it.</summary>
        public static void Post<T>(T callback) where T : struct
        {
            _pending.Enqueue((typeof(T), callback));
        }

        /// <summary>Stand-in only: shuts down and forgets every achievement, stat and registered callback.</summary>
        public static void ResetStandIn()
        {
            Shutdown();
            SteamUserStats.Clear();
            CallbackRegistry.Clear();
        }
    }

    public static class SteamUserStats
    {
        private static readonly Dictionary<string, bool> _achievements = new Dictionary<string, bool>();
        private static readonly Dictionary<string, int> _intStats = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> _floatStats = new Dictionary<string, float>();
        private static HashSet<string> _storedAchievements = new HashSet<string>();
        private static Dictionary<string, object> _storedStats = new Dictionary<string, object>();
        private static int _storeCount;

        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.initialized || string.IsNullOrEmpty(pchName))
                return false;
            _achievements[pchName] = true;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (!SteamAPI.initialized || string.IsNullOrEmpty(pchName))
                return false;
            pbAchieved = _achievements.TryGetValue(pchName, out var achieved) && achieved;
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (!SteamAPI.initialized || string.IsNullOrEmpty(pchName) || _floatStats.ContainsKey(pchName))
                return false;
            _intStats[pchName] = nData;
            return true;
        }

        /// <summary>A stat never set reads 0; a stat set as float cannot be read as int (and the other way round).</summary>
        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (!SteamAPI.initialized || string.IsNullOrEmpty(pchName) || _floatStats.ContainsKey(pchName))
                return false;
            _intStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamAPI.initialized)
                return false;
            _storedAchievements = new HashSet<string>(_achievements.Where(a => a.Value).Select(a => a.Key));
            _storedStats = _intStats.ToDictionary(s => s.Key, s => (object)s.Value);
            foreach (var s in _floatStats)
                _storedStats[s.Key] = s.Value;
            _storeCount++;
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamAPI.initialized)
                return false;
            foreach (var key in _intStats.Keys.ToList())
                _intStats[key] = 0;
            foreach (var key in _floatStats.Keys.ToList())
                _floatStats[key] = 0f;
            if (bAchievementsToo)
            {
                foreach (var key in _achievements.Keys.ToList())
                    _achievements[key] = false;
            }
            // The reset goes to the server at once, as Steam's does.
            StoreStats();
            return true;
        }

        /// <summary>Stand-in only: the achievements unlocked as of the last StoreStats.</summary>
        public static IReadOnlyCollection<string> storedAchievements
        {
            get { return _storedAchievements.ToArray(); }
        }

        /// <summary>Stand-in only: the stats (int or float) as of the last StoreStats.</summary>
        public static IReadOnlyDictionary<string, object> storedStats
        {
            get { return new Dictionary<string, object>(_storedStats); }
        }

        /// <summary>Stand-in only: how many times StoreStats succeeded.</summary>
        public static int storeCount
        {
            get { return _storeCount; }
        }

        internal static void Clear()
        {
            _achievements.Clear();
            _intStats.Clear();
            _floatStats.Clear();
            _storedAchievements = new HashSet<string>();
            _storedStats = new Dictionary<string, object>();
            _storeCount = 0;
        }
    }

    internal static class CallbackRegistry
    {
        private static readonly List<object> _callbacks = new List<object>();

        public static void Add(object callback)
        {
            if (!_callbacks.Contains(callback))
                _callbacks.Add(callback);
        }

        public static void Remove(object callback)
        {
            _callbacks.Remove(callback);
        }

        public static void Dispatch(Type type, object value)
        {
            foreach (var c in _callbacks.ToArray())
            {
                if (c is ICallbackTarget target && target.CallbackType == type)
                    target.Deliver(value);
            }
        }

        public static void Clear()
        {
            _callbacks.Clear();
        }
    }

    internal interface ICallbackTarget
    {
        Type CallbackType { get; }
        void Deliver(object value);
    }

    public sealed class Callback<T> : ICallbackTarget, IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private event DispatchDelegate m_Func;
        private bool _registered;

        public Callback(DispatchDelegate func, bool bGameServer = false)
        {
            Register(func);
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        public void Register(DispatchDelegate func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));
            if (_registered)
                Unregister();
            m_Func = func;
            CallbackRegistry.Add(this);
            _registered = true;
        }

        public void Unregister()
        {
            CallbackRegistry.Remove(this);
            _registered = false;
        }

        public void Dispose()
        {
            Unregister();
            m_Func = null;
        }

        Type ICallbackTarget.CallbackType
        {
            get { return typeof(T); }
        }

        void ICallbackTarget.Deliver(object value)
        {
            var func = m_Func;
            if (func == null)
                return;
            try
            {
                func((T)value);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
