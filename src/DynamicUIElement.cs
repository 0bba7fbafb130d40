/*
 * Shows or hides a UI group through its CanvasGroup, based on game mode and the current input
 * scheme. Hiding sets alpha to zero and turns off raycasts and interaction. Showing restores the
 * values captured in Awake, and child Selectables can be toggled as well. Non-multiplayer elements
 * re-evaluate on every gamepad or keyboard switch; multiplayer elements are evaluated only once at
 * Start.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class DynamicUIElement : MonoBehaviour
{
    [SerializeField, Tooltip("If true overrides other dependecies")] private bool _demoElement;
    [SerializeField, Tooltip("If true overrides other dependecies")] private bool _multiplayerElement;
    [SerializeField] private InputSchemeType[] _inputTypes;
    [SerializeField] private bool _controlSelectables;

    private CanvasGroup _group;
    private bool _initialBlockRaycasts;
    private bool _initialInteractable;
    private bool _subscribedToEvents;
    private Selectable[] _selectables;

    private void Awake()
    {
        _group = GetComponent<CanvasGroup>();
        // Selectables are collected once, so children added later are not toggled.
        _selectables = GetComponentsInChildren<Selectable>();
        // Captured before any change, so showing restores the authored settings instead of forcing
        // them on.
        _initialInteractable = _group.interactable;
        _initialBlockRaycasts = _group.blocksRaycasts;
    }

    private void OnEnable()
    {
        // The first enable comes before Start, which subscribes; a later one re-adds what
        // OnDisable removed.
        if (_subscribedToEvents)
        {
            InputActionsManager.instance.onGamepadSwitch += SwitchScheme;
            InputActionsManager.instance.onKeyboardSwitch += SwitchScheme;
        }
    }

    private void OnDisable()
    {
        if (_subscribedToEvents)
        {
            InputActionsManager.instance.onGamepadSwitch -= SwitchScheme;
            InputActionsManager.instance.onKeyboardSwitch -= SwitchScheme;
        }
    }

    private void Start()
    {
        if (!_multiplayerElement)
        {
            _subscribedToEvents = true;
            InputActionsManager.instance.onGamepadSwitch += SwitchScheme;
            InputActionsManager.instance.onKeyboardSwitch += SwitchScheme;
        }

        SwitchScheme();
    }

    private void SwitchScheme()
    {
        // A demo element in the demo shows first. Otherwise, in a multiplayer game only
        // multiplayer elements show. Outside multiplayer, visibility follows whether the current
        // scheme is listed in _inputTypes.
        bool active = false;
        if (_demoElement && GameManager.isDemo)
        {
            active = true;
        }
        else if (_multiplayerElement && GameManager.isMultiplayer)
        {
            active = true;
        }
        else if (!GameManager.isMultiplayer)
        {
            active = _inputTypes.Contains(InputActionsManager.currentScheme);
        }

        _group.alpha = active ? 1 : 0;
        _group.blocksRaycasts = active ? _initialBlockRaycasts : false;
        _group.interactable = active ? _initialInteractable : false;

        if (_controlSelectables)
        {
            _selectables.ForEach(e => e.enabled = active);
        }
    }
}
