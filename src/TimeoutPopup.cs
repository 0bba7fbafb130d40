/*
 * Shows a single popup, built from a prefab, with a title, a message and a countdown fill. It
 * closes when the apply key or gamepad button is pressed, or when the countdown runs out.
 * ShowPopup instantiates the prefab, switches its Animator to On, fills in the texts and
 * callbacks, and starts the countdown; while a popup exists, further calls are ignored.
 * _isDisposed lets only the first of apply or timeout act, so just one of those callbacks runs
 * before the Animator goes back to Off. The object keeps blocking new popups until DestroyUI or
 * something else destroys it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(Animator))]
public class TimeoutPopup : MonoBehaviour
{
    private static TimeoutPopup _current;

    [SerializeField] private Image _timeoutImage;
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private TextMeshProUGUI _message;
    [SerializeField] private CanvasGroup _pressToConfirm;
    [SerializeField] private CanvasGroup _pressToClose;
    [SerializeField] private Key _keyboardApplyKey = Key.Escape;
    [SerializeField] private UnityEngine.InputSystem.LowLevel.GamepadButton _gamepadApplyButton = UnityEngine.InputSystem.LowLevel.GamepadButton.East; 
    [SerializeField] private float _timeout = 2f;

    private bool _isDisposed;

    private Animator _animator;
    private Action _onStartPopup;
    private Action _onApplyPopup;
    private Action _onTimoutPopup;

    public enum State
    {
        Off = 0,
        On,
    }

    private bool wasKeyboardApplyButtonPressed => Keyboard.current != null && Keyboard.current[_keyboardApplyKey].wasPressedThisFrame;
    private bool wasGamepadApplyButtonPressed => Gamepad.current != null && Gamepad.current[_gamepadApplyButton].wasPressedThisFrame;

    public const float LockedContentPopupTimeout = 1.5f;

    private void Awake()
    {
        _animator = GetComponent<Animator>();  
    }

    private void Update()
    {
        if (_isDisposed) return;

        if (wasKeyboardApplyButtonPressed || wasGamepadApplyButtonPressed)
        {
            OnApplyPopup();
        }
    }

    public static void ShowPopup(GameObject popupPrefab, Action onStartPopup = null, Action onApplyPopup = null, Action onTimeoutPopup = null,
                                 string titleText = null, string messageText = null, float timeout = 0f, bool showConfirmation = true)
    {
        if(_current)
        {
            return;
        }

        // The prefab must have a TimeoutPopup on its root; otherwise GetComponent returns null and
        // the next line throws.
        _current = Instantiate(popupPrefab).GetComponent<TimeoutPopup>();
        _current.SetState(State.On);
        
        _current._title.text = titleText;
        _current._message.text = messageText;

        _current._onStartPopup = onStartPopup;
        _current._onApplyPopup = onApplyPopup;
        _current._onTimoutPopup = onTimeoutPopup;

        // A timeout of 0 keeps the value serialized on the prefab.
        if (timeout != 0f)
            _current._timeout = timeout;

        onStartPopup?.Invoke();

        // Only one hint is made visible; the other keeps whatever alpha the prefab gives it.
        if (showConfirmation)
            _current._pressToConfirm.alpha = 1f;
        else
            _current._pressToClose.alpha = 1f;

        _current.StartCoroutine(_current.WaitForPopupTimeout());
    }

    private IEnumerator WaitForPopupTimeout()
    {
        float timeLeft = _timeout;

        while (timeLeft > 0f)
        {
            // The fill falls from 1 toward 0: with a 2-second timeout it reads 0.75 after 0.5 s.
            // Time.deltaTime is scaled, so the countdown stops while timeScale is 0.
            _timeoutImage.fillAmount = timeLeft / _timeout;

            timeLeft -= Time.deltaTime;
            yield return null;
        }

        OnTimoutPopup();
    }

    private void OnApplyPopup()
    {
        if (_isDisposed) return;

        ClosePopup();
        // Setting the flag also stops Update from reading input. The countdown keeps running, but
        // it returns early when it reaches OnTimoutPopup.
        _isDisposed = true;

        _onApplyPopup?.Invoke();
    }

    private void OnTimoutPopup()
    {
        if (_isDisposed) return;

        ClosePopup();
        _isDisposed = true;

        _onTimoutPopup?.Invoke();
    }

    private void ClosePopup()
    {
        SetState(State.Off);
    }

    public void DestroyUI()
    {
        Destroy(gameObject);
    }

    public void SetState(State state)
    {
        // The Animator needs an integer parameter named State; Off sends 0 and On sends 1.
        _animator.SetInteger("State", (int)state);
    }
}
