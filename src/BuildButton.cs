/*
 * Raises the static onButtonClicked event with this button's player index. In multiplayer, Start
 * shows the keyboard or gamepad prompt depending on whether that player's devices include a mouse,
 * and clicks are ignored for players without one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BuildButton : MonoBehaviour
{
    [SerializeField] int _playerIndex;
    [SerializeField] Button _button;
    [SerializeField] CanvasGroup _gamepadCanvas;
    [SerializeField] CanvasGroup _keyboardCanvas;

    public static event Action<int> onButtonClicked;

    private void Awake()
    {
        _button.onClick.AddListener(() =>
        {
            InvokeButtonAction();
        });
    }

    private void Start()
    {
        if(! GameManager.isMultiplayer)
            return;

        bool isMouse = InputActionsManager.IsMouseInDevices(_playerIndex);

        _gamepadCanvas.SetActive(!isMouse);
        _keyboardCanvas.SetActive(isMouse);
    }

    private void InvokeButtonAction()
    {
        if (GameManager.isMultiplayer && ! InputActionsManager.IsMouseInDevices(_playerIndex))
            return;

        onButtonClicked?.Invoke(_playerIndex);
    }
}
