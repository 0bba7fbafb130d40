/*
 * Controls-rebinding screen reached from the options menu. The static OpenControls and
 * CloseControls show or hide the panel through one stored instance, set the game state and pass UI
 * focus to and from GameOptions. While the panel is enabled it listens to InputRebindingManager,
 * so the back button is locked once a rebind starts and unlocked when it completes or is
 * cancelled.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameControls : UIBase
{
	/// <summary>
	/// Set in VirtualAwake. The static Open and Close methods dereference it without a check, so
	/// this object must have awoken before either is called.
	/// </summary>
	private static GameControls _instance;

	[SerializeField] private Button _backButton;

	public const string InputRebindsKey = "InputRebinds";

	protected override void VirtualAwake()
	{
		base.VirtualAwake();
		_instance = this;

		_backButton.onClick.AddListener(() => CloseControls());
	}

	protected override void VirtualOnEnable()
	{
		base.VirtualOnEnable();
		// Each subscription has a matching removal in VirtualOnDisable, so a hidden panel stops
		// reacting to rebind events.
		InputRebindingManager.instance.onRebindStart += DisableBackButton;
		InputRebindingManager.instance.onRebindCancel += EnableBackButton;
		InputRebindingManager.instance.onRebindComplete += EnableBackButton;
	}

	protected override void VirtualOnDisable()
	{
		base.VirtualOnDisable();
		InputRebindingManager.instance.onRebindStart -= DisableBackButton;
		InputRebindingManager.instance.onRebindCancel -= EnableBackButton;
		InputRebindingManager.instance.onRebindComplete -= EnableBackButton;
	}

	protected override void SwitchToGamepad()
	{
		// The pending rebind is cancelled before the base switch runs, so it is not left running
		// once input moves to the gamepad.
		InputRebindingManager.CancelRebindingOperation();
		base.SwitchToGamepad();
	}

	public static void OpenControls()
	{
		_instance.SetState(State.On);
		GameManager.currentGameState = GameState.Controls;
		_instance.SwitchControlsGroup(InputActionsManager.instance.isGamepad);
		UIManager.SetCurrentUI(_instance);
		UIManager.SelectSelectable();
	}

	public static void CloseControls()
	{
		_instance.SetState(State.Off);
		GameManager.currentGameState = GameState.Options;
		UIManager.SetCurrentUI(GameOptions.instance);
		UIManager.SelectSelectable();
	}

	private void DisableBackButton()
	{
		_backButton.interactable = false;
	}

	private void EnableBackButton()
	{
		_backButton.interactable = true;
	}
}
