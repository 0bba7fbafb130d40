/*
 * Static front for the level's top HUD that sets an Animator integer, the boss bar fill and the
 * portrait. The last LevelTopUI to run Awake serves every call.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelTopUI : MonoBehaviour
{
    const string AnimatorState = "State";

    static LevelTopUI _instance;

    Animator _animator;

    [SerializeField]
    Image _bossBarFill = null,
          _portraitImage = null;


    void Awake()
    {
        _instance = this;
        _animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Adjust lebel top UI.
    /// </summary>
    public static void SetState(TopUIState state) => _instance._animator.SetInteger(AnimatorState, (int)state);

    public static void SetBossBarFill(float fillAmount) => _instance._bossBarFill.fillAmount = fillAmount;

    /// <summary>
    /// overrideSprite changes what the Image draws and leaves its sprite field as it is.
    /// </summary>
    public static void SetBossPortrait(Sprite portrait) => _instance._portraitImage.overrideSprite = portrait;
}
