/*
 * Drives the bars and minion portrait over one entity: EntityBase's ModifyArmor and ModifyHealth
 * call SetArmorAndHealthBarsFill, which tints the bars from _barColorConfigs, sets fill from
 * current and maximum values and shows or hides them. Building sites use SetComplexityBarFill,
 * which puts complexity on the armor bar. While enabled it listens to PlayerHUD.onUIToggle, which
 * hides both canvases in debug builds.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityUI : MonoBehaviour
{
    [SerializeField] private Image _armorBar;
    [SerializeField] private Image _healthBar;
    [SerializeField] private Image _minionPortrait;
    [SerializeField] private Canvas _topCanvas;
    [SerializeField] private Canvas _bottomCanvas;
    [SerializeField] private BarColorConfig[] _barColorConfigs;

    /// <summary>
    /// _buildingSite is null unless the parent entity is a BuildingSite, so SetComplexityBarFill
    /// works only there.
    /// </summary>
    private EntityBase _entity;
    private BuildingSite _buildingSite;
    private const float BottomCanvasOffset = 0.1f;

    private void Awake()
    {
        _entity = GetComponentInParent<EntityBase>();
        _buildingSite = _entity as BuildingSite;
        FixCanvasPosition();
    }

    private void OnEnable()
    {
        // Pairing with the unsubscribe in OnDisable keeps disabled UIs off the static event.
        PlayerHUD.onUIToggle += ToggleUI;
    }

    private void OnDisable()
    {
        PlayerHUD.onUIToggle -= ToggleUI;
    }

    public void SetArmorAndHealthBarsFill(BarColor armorBarColor = BarColor.Undefined, 
        BarColor healthBarColor = BarColor.Undefined)
    {
        // Every matching entry is applied, so among duplicates the last wins; Undefined leaves a
        // colour unchanged unless a config uses it.
        foreach (var barColorConfig in _barColorConfigs)
        {
            if (armorBarColor == barColorConfig.barColor)
            {
                _armorBar.color = barColorConfig.color;
            }
            
            if (healthBarColor == barColorConfig.barColor)
            {
                _healthBar.color = barColorConfig.color;
            }
        }
        
        SetBarFill(ConditionType.Armor, _entity.armor, _entity.maxArmor);
        SetBarFill(ConditionType.Health, _entity.health, _entity.maxHealth);

        // The hide checks below run last and win. Armor full with health 50/100 shows only the
        // health bar; any armor loss shows both.
        if (_entity.armor < _entity.maxArmor)
        {
            SetBarActive(ConditionType.Armor, true);
            SetBarActive(ConditionType.Health, true);
        }
        
        if (_entity.health < _entity.maxHealth)
        {
            SetBarActive(ConditionType.Health, true);
        }

        if (_entity.isDestroyed || _entity.isArmorFull)
        {
            SetBarActive(ConditionType.Armor, false);
        }
        
        if (_entity.isDestroyed || (_entity.isHealthFull && _entity.isArmorFull))
        {
            SetBarActive(ConditionType.Health, false);
        }
    }

    public void SetComplexityBarFill(BarColor complexityBarColor = BarColor.Undefined)
    {
        // Building sites reuse the armor bar for complexity, shown only while it is neither empty
        // nor full. A colour missing from _barColorConfigs keeps the current tint.
        _armorBar.color = Extensions.Find(_barColorConfigs, b => b.barColor == complexityBarColor)?.color ?? _armorBar.color;
        SetBarFill(ConditionType.Armor, _buildingSite.complexity, _buildingSite.maxComplexity);
        SetBarActive(ConditionType.Armor, !_buildingSite.isComplexityFull && !_buildingSite.isComplexityVoid);
    }

    public void SetBarFill(ConditionType conditionType, int currentFill, int maxFill)
    {
        // Casting first keeps integer division from truncating, e.g. 3 of 4 gives 0.75, not 0.
        SetBarFill(conditionType, (float) currentFill, (float) maxFill);
    }
    
    public void SetBarFill(ConditionType conditionType, float currentFill, float maxFill)
    {
        GetBar(conditionType).fillAmount = currentFill / maxFill;
    }
    
    public void SetBarActive(ConditionType conditionType, bool active)
    {
        GetBar(conditionType).gameObject.SetActive(active);
    }
    
    private void ToggleUI(bool enabled)
    {
        // Ignored outside debug builds; a true value hides both canvases.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        _topCanvas.enabled = !enabled;
        _bottomCanvas.enabled = !enabled;
    }
    
    private void FixCanvasPosition()
    {
        var canvasPosition = _bottomCanvas.transform.localPosition;
        _bottomCanvas.transform.localPosition = new Vector3(canvasPosition.x, canvasPosition.y,
            canvasPosition.z - BottomCanvasOffset);
    }

    private Image GetBar(ConditionType conditionType)
    {
        // Any type other than Health maps to the armor bar, which is how complexity shares it.
        return conditionType == ConditionType.Health ? _healthBar : _armorBar;
    }

    public void ShowMinionPortrait(Sprite portraitSprite)
    {
        _minionPortrait.overrideSprite = portraitSprite;
        _minionPortrait.enabled = true;
    }

    public void HideMinionPortrait()
    {
        _minionPortrait.enabled = false;
    }
}
