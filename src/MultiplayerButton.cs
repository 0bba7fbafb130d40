/*
 * A menu button that shows one of two child visuals for its normal and highlighted look and runs
 * an assigned action with an animation trigger and confirm sound. It also exposes its four
 * neighbours so a navigator can step between buttons. It does nothing on InvokeAction until
 * Initialize hands it an action and marks it active.
 */
using UnityEngine;
using UnityEngine.Events;

public class MultiplayerButton : MonoBehaviour
{
    #region PROPERTIES

    #region PRIVATE SERIALIZED AND NON SERIALIZED FIELDS

    [SerializeField]
    private MultiplayerButton _upButton;
    [SerializeField]
    private MultiplayerButton _downButton;
    [SerializeField]
    private MultiplayerButton _leftButton;
    [SerializeField]
    private MultiplayerButton _rightButton;
    [SerializeField]
    private Animator _anim;

    private GameObject _normalObject;
    private GameObject _selectedObject;
    private UnityAction _buttonAction;

    #endregion

    #endregion

    #region METHODS

    #region PROPERTY METHODS

    public bool active { get; private set; }

    public MultiplayerButton upButton => _upButton;
    public MultiplayerButton downButton => _downButton;
    public MultiplayerButton leftButton => _leftButton;
    public MultiplayerButton rightButton => _rightButton;

    #endregion

    #region UNITY BEHAVIOUR METHODS

    private void Awake()
    {
        // Child order matters: child 0 is the normal look, child 1 the highlighted one; GetChild
        // throws if fewer than two children exist.
        _normalObject = transform.GetChild(0).gameObject;
        _selectedObject = transform.GetChild(1).gameObject;
    }

    #endregion

    public void Initialize(UnityAction buttonAction)
    {
        _buttonAction = buttonAction;
        active = true;
        SetActive(active);
    }

    /// <summary>
    /// Ignored while inactive. A null action is skipped, and the trigger and confirm sound still
    /// play.
    /// </summary>
    public void InvokeAction()
    {
        if (active == false)
        {
            return;
        }

        _buttonAction?.Invoke();

        if (_anim)
        {
            _anim.SetTrigger("Activate");
        }

        AudioManager.PlayUIConfirmClip();
    }

    /// <summary>
    /// Each visual is swapped only if it exists; the select sound plays only when highlighting, not
    /// when clearing.
    /// </summary>
    public void SetHighlight(bool isHighlighting)
    {
        if(_normalObject)
        {
            _normalObject.SetActive(!isHighlighting);
        }

        if (_selectedObject)
        {
            _selectedObject.SetActive(isHighlighting);
        }

        if(isHighlighting)
        {
            AudioManager.PlayUISelectClip();
        }
    }

    /// <summary>
    /// Only changes the flag that InvokeAction checks; the GameObject's own active state is
    /// untouched.
    /// </summary>
    public void SetActive(bool active)
    {
        this.active = active;
    }

    #endregion
}
