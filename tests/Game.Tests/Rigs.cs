using System.Collections.Generic;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Game.Tests
{
    /// <summary>
    /// Objects that the game's scenes and prefabs hold, built for tests as the editor would have stored them.
    /// </summary>
    public static class Rigs
    {
        /// <summary>The inspector wiring of a player's PlayerInput: each action's event to its InputActionsManager handler.</summary>
        private static readonly Dictionary<string, string> ActionHandlers = new Dictionary<string, string>
        {
            { "LeftClick", "OnLeftClick" },
            { "CursorMove", "OnCursorMove" },
            { "MouseZoom", "OnMouseZoomStart" },
            { "PrimaryAction", "OnPrimaryActionStart" },
            { "SecondaryAction", "OnSecondaryActionStart" },
            { "CancelAction", "OnCancelActionExecute" },
            { "UpgradeAction", "OnUpgradeActionStart" },
            { "BuildPanel", "OnBuildPanelToggle" },
            { "BuildingInfo", "OnBuildingInfoToggle" },
            { "BuildPanelCardLeft", "OnBuildPanelCardLeft" },
            { "BuildPanelCardRight", "OnBuildPanelCardRight" },
            { "Pause", "OnPauseStart" },
            { "GamepadZoom", "OnGamepadZoomToggle" },
            { "GamepadAttack", "OnGamepadAttackExecute" },
            { "MenuBack", "OnMenuBackStart" },
            { "MapNavigationUp", "OnMapNavigationUp" },
            { "MapNavigationDown", "OnMapNavigationDown" },
            { "MapNavigationLeft", "OnMapNavigationLeft" },
            { "MapNavigationRight", "OnMapNavigationRight" },
            { "MapModeToggle", "OnMapModeToggle" },
            { "MapApply", "OnMapApply" },
            { "MultiplayerUIChange", "OnMultiplayerUIChange" },
            { "MultiplayerApplyStart", "OnMultiplayerApplyStart" },
            { "UIDeselect", "OnUIDeselect" },
            { "LevelStateOverride", "OnLevelStateOverride" }
        };

        /// <summary>The first scene's persistent managers (GameManager with its data, loading, Steam, audio), awake.</summary>
        public static void Managers()
        {
            Engine.Build(FirstScene.BuildManagers);
        }

        public static EventSystem EventSystem()
        {
            return SceneData.Add<EventSystem>("EventSystem");
        }

        /// <summary>
        /// A player's input object as the scene or the player prefab holds it: PlayerInput with the game's actions,
        /// wired to an InputActionsManager. Left inactive when it is to be a prefab.
        /// </summary>
        public static GameObject PlayerInputObject(bool active = true)
        {
            var go = new GameObject("PlayerInput");
            go.SetActive(false);
            var playerInput = go.AddComponent<PlayerInput>();
            playerInput.actions = Resources.Load<InputActionAsset>("Input/GameControls");
            playerInput.notificationBehavior = PlayerNotifications.InvokeUnityEvents;
            playerInput.defaultActionMap = "Menu";
            var manager = go.AddComponent<InputActionsManager>();
            foreach (var pair in ActionHandlers)
                playerInput.AddActionEventListener(pair.Key, manager, pair.Value);
            playerInput.deviceLostEvent.AddPersistentListener(manager, "OnDeviceLost");
            playerInput.deviceRegainedEvent.AddPersistentListener(manager, "OnDeviceRegained");
            playerInput.controlsChangedEvent.AddPersistentListener(manager, "OnControlsChanged");
            if (active)
                go.SetActive(true);
            return go;
        }

        /// <summary>A single player on keyboard and mouse, awake.</summary>
        public static InputActionsManager KeyboardPlayer()
        {
            InputSystem.AddDevice<Keyboard>();
            InputSystem.AddDevice<Mouse>();
            return PlayerInputObject().GetComponent<InputActionsManager>();
        }
    }
}
