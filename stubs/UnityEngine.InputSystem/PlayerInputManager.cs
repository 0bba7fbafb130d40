// Engine stand-in: UnityEngine.InputSystem.PlayerInputManager (Unity's local-multiplayer join manager). With
// JoinPlayersWhenButtonIsPressed and joining enabled, a button pressed on a device no player has joins a new player:
// the player prefab is instantiated (its Awake/OnEnable run) and its PlayerInput gets that device (plus the other
// devices its control scheme requires). Joins and leaves are announced as its notification behaviour says (the
// "OnPlayerJoined"/"OnPlayerLeft" messages to this object, the joined/left UnityEvents, or the C# events).
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    public enum PlayerJoinBehavior
    {
        JoinPlayersWhenButtonIsPressed,
        /// <summary>
        /// This stub has no join action field, so nothing in this class joins a player under this
        /// behaviour. In Unity, triggering the manager's join action joins a player.
        /// </summary>
        JoinPlayersWhenJoinActionIsTriggered,
        JoinPlayersManually
    }

    public class PlayerInputManager : MonoBehaviour
    {
        public const string PlayerJoinedMessage = "OnPlayerJoined";
        public const string PlayerLeftMessage = "OnPlayerLeft";

        [SerializeField] private PlayerNotifications m_NotificationBehavior;
        [SerializeField] private int m_MaxPlayerCount = -1;
        [SerializeField] private bool m_AllowJoining = true;
        [SerializeField] private PlayerJoinBehavior m_JoinBehavior;
        [SerializeField] private PlayerJoinedEvent m_PlayerJoinedEvent = new PlayerJoinedEvent();
        [SerializeField] private PlayerLeftEvent m_PlayerLeftEvent = new PlayerLeftEvent();
        [SerializeField] private GameObject m_PlayerPrefab;
        /// <summary>
        /// The split-screen settings are stored, but nothing in this class reads them. In Unity,
        /// splitScreen makes the manager divide the screen among the joined players' cameras.
        /// </summary>
        [SerializeField] private bool m_SplitScreen;
        [SerializeField] private bool m_MaintainAspectRatioInSplitScreen;
        [SerializeField] private int m_FixedNumberOfSplitScreens = -1;

        public event Action<PlayerInput> onPlayerJoined;
        public event Action<PlayerInput> onPlayerLeft;

        public static PlayerInputManager instance { get; private set; }

        public int playerCount
        {
            get { return PlayerInput.all.Count; }
        }

        /// <summary>The most players that may join; -1 for no limit. (Settable in the stand-in, as the inspector sets it.)</summary>
        public int maxPlayerCount
        {
            get { return m_MaxPlayerCount; }
            set { m_MaxPlayerCount = value; }
        }

        public bool joiningEnabled
        {
            get { return m_AllowJoining; }
        }

        public PlayerJoinedEvent playerJoinedEvent
        {
            get { return m_PlayerJoinedEvent ?? (m_PlayerJoinedEvent = new PlayerJoinedEvent()); }
        }

        public PlayerInput JoinPlayer(int playerIndex = -1, int splitScreenIndex = -1, string controlScheme = null, InputDevice pairWithDevice = null)
        {
            if (!CheckIfPlayerCanJoin(playerIndex))
                return null;
            return PlayerInput.Instantiate(m_PlayerPrefab, playerIndex, controlScheme, splitScreenIndex, pairWithDevice);
        }

        private bool CheckIfPlayerCanJoin(int playerIndex = -1)
        {
            if (m_PlayerPrefab == null)
            {
                Debug.LogError("playerPrefab must be set in order to be able to join new players", this);
                return false;
            }
            if (m_MaxPlayerCount >= 0 && playerCount >= m_MaxPlayerCount)
            {
                Debug.LogError("Have reached maximum player count of " + m_MaxPlayerCount, this);
                return false;
            }
            if (playerIndex != -1 && PlayerInput.all.Any(p => p.playerIndex == playerIndex))
            {
                Debug.LogError("Player index #" + playerIndex + " is already taken by player " + PlayerInput.GetPlayerByIndex(playerIndex), this);
                return false;
            }
            return true;
        }

        internal bool JoinsOnButtonPress()
        {
            return isActiveAndEnabled && m_AllowJoining && m_JoinBehavior == PlayerJoinBehavior.JoinPlayersWhenButtonIsPressed;
        }

        internal void JoinFromDevice(InputDevice device)
        {
            // Only devices the player's actions can use join (a scheme must support them).
            if (m_PlayerPrefab != null)
            {
                var prefabInput = m_PlayerPrefab.GetComponentInChildren<PlayerInput>(true);
                var asset = prefabInput != null ? prefabInput.actions : null;
                if (asset != null && !asset.IsUsableWithDevice(device))
                    return;
            }
            JoinPlayer(-1, -1, null, device);
        }

        private void OnEnable()
        {
            if (instance == null)
                instance = this;
            else if (instance != this)
                Debug.LogWarning("Multiple PlayerInputManagers in the game. There should only be one PlayerInputManager", this);
        }

        private void OnDisable()
        {
            if (instance == this)
                instance = null;
        }

        internal void NotifyPlayerJoined(PlayerInput player)
        {
            Notify(PlayerJoinedMessage, m_PlayerJoinedEvent, onPlayerJoined, player);
        }

        internal void NotifyPlayerLeft(PlayerInput player)
        {
            Notify(PlayerLeftMessage, m_PlayerLeftEvent, onPlayerLeft, player);
        }

        private void Notify(string message, UnityEvent<PlayerInput> unityEvent, Action<PlayerInput> csharpEvent, PlayerInput player)
        {
            switch (m_NotificationBehavior)
            {
                case PlayerNotifications.SendMessages:
                    gameObject.SendMessage(message, player, SendMessageOptions.DontRequireReceiver);
                    break;
                case PlayerNotifications.BroadcastMessages:
                    gameObject.BroadcastMessage(message, player, SendMessageOptions.DontRequireReceiver);
                    break;
                case PlayerNotifications.InvokeUnityEvents:
                    if (unityEvent != null)
                        Engine.Call(() => unityEvent.Invoke(player));
                    break;
                case PlayerNotifications.InvokeCSharpEvents:
                    InputRuntime.InvokeSafely(csharpEvent, player);
                    break;
            }
        }

        [Serializable]
        public class PlayerJoinedEvent : UnityEvent<PlayerInput>
        {
        }

        [Serializable]
        public class PlayerLeftEvent : UnityEvent<PlayerInput>
        {
        }
    }
}
