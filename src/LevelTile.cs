/*
 * Drives one level's tile on a level-select map. Awake caches the parent object and hides every
 * difficulty sprite, then InitalizeTile shows the locked or won overlays for the given State. The
 * Activate methods load the level through GameManager. IsTileEnabled gates single-player loading
 * and also shows a locked-content popup when it refuses.
 */
using UnityEngine;
using Translatrone;

public class LevelTile : MonoBehaviour
{
    [SerializeField]
    float _cameraOrtho = 5;

    [SerializeField]
    int _levelIndex = 0;

    [SerializeField]
    SpriteRenderer _mapSprite = null,
                   _wonSprite = null,
                   _lockedSprite = null;

    [SerializeField]
    Transform _cameraTarget = null,
              _difficultiesParent = null;

    State _state;
    GameObject _parent;
    SpriteRenderer[] _difficultySprites;

    public State state => _state;

    public int levelIndex => _levelIndex;

    public GameObject parent => _parent;

    /// <summary>
    /// Falls back to the tile's own transform when no camera target is assigned.
    /// </summary>
    public Transform cameraTarget => _cameraTarget ? _cameraTarget : transform;

    public float cameraOrtho => _cameraOrtho;


    void Awake()
    {
        // Requires the tile to sit under a parent transform; Awake throws otherwise.
        _parent = transform.parent.gameObject;

        _difficultySprites = _difficultiesParent.GetComponentsInChildren<SpriteRenderer>();
        // Every difficulty marker starts hidden, so only the one enabled for a Won tile is
        // visible.
        _difficultySprites.ForEach(s => s.enabled = false);
    }

    /// <summary>
    /// Initialize level tile at the beginning.
    /// </summary>
    public void InitalizeTile(State state)
    {
        _state = state;

        SetMapEnabled(false);

        switch (_state)
        {
            case State.Locked:
                _wonSprite.enabled = false;
                _lockedSprite.enabled = true;
                break;
            case State.Unlocked:
                _wonSprite.enabled = false;
                _lockedSprite.enabled = false;
                break;
            case State.Won:
                _wonSprite.enabled = true;
                _lockedSprite.enabled = false;
                // The returned index selects a child SpriteRenderer under _difficultiesParent, so
                // it must be below their count.
                _difficultySprites[GameData.GetHighestDifficultyWonIndex(levelIndex)].enabled = true;
                break;
        }
    }

    /// <summary>
    /// Set the map sprite enabled with the given state.
    /// </summary>
    public void SetMapEnabled(bool enabled) => _mapSprite.enabled = enabled;

    /// <summary>
    /// Activates single player level.
    /// </summary>
    public void ActivateSinglePlayerLevel()
    {
        // A refused tile has already shown its popup inside IsTileEnabled, so returning is enough
        // here.
        if (!IsTileEnabled())
        {
            return;
        }

        GameData.isLevelRestart = true;

        GameManager.LoadLevel(levelIndex);
    }

    /// <summary>
    /// Activates multiplayer level.
    /// </summary>
    public void ActivateMultiplayerLevel()
    {
        // No IsTileEnabled check runs on this path, so no locked popup appears and the state is
        // not consulted.
        GameData.isLevelRestart = true;

        GameManager.LoadLevel(levelIndex);
    }

    /// <summary>
    /// Check tile is available for level loading.
    /// </summary>
    public bool IsTileEnabled()
    {
        // Needs a level config for this index, and a Locked tile passes only while the input
        // override flag is set. For example, a Locked tile with a config and the override off
        // gives false.
        bool enabled = GameManager.IsLevelConfigExists(levelIndex) && (_state != State.Locked || InputActionsManager.isLevelStateOverride);
        
        if (!enabled)
        {
            // The popup goes to the map menu in single player and to the multiplayer campaign UI
            // otherwise.
            if (!GameManager.isMultiplayer)
            {
                MenuMap.InvokeLockedContentPopup("level-locked");
            }
            else
            {
                MultiplayerCampaignUI.InvokeLockedContentPopup("level-locked");
            }
        }

        return enabled;
    }


    #region LevelStateCheck
    public enum State
    {
        Locked,
        Unlocked,
        Won
    }
    #endregion
}
