/*
 * Shows the remaining time of a non-default player projectile and counts it down every frame by
 * the frame time. Once five or fewer seconds remain, it switches the animator into the
 * last-seconds state. When the time has run out, it calls the player's UpdatePlayerProjectile with
 * a stun effect type and zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AmmoPanel : CustomMonoBehaviour
{
    [SerializeField] Image _ammoImage;
    [SerializeField] TextMeshProUGUI _timeText;

    private Animator _animator;
    private PawnPlayer _player;

    private const string State = "State";
    private const float LastSecondsTime = 5f;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _player = GetComponentInParent<PawnPlayer>();
    }

    private void Update()
    {
        if(_player.playerProjectile.isDefault)
            return;

        if (_player.projectileEffectTime > 0)
        {
            if (_player.projectileEffectTime <= LastSecondsTime)
            {
                SetAmmoPanelState(AmmoPanelState.LastSeconds);
            }
            _ammoImage.overrideSprite = _player.playerProjectile.ammoPanelSprite;
            _timeText.text = Mathf.RoundToInt(_player.projectileEffectTime).ToString();
        }
        else
        {
            _player.UpdatePlayerProjectile(DebuffEffectType.Stun, 0);
        }

        _player.projectileEffectTime -= Time.deltaTime;
    }

    public void SetAmmoPanelState(AmmoPanelState state)
    {
        _animator.SetInteger(State, (int)state);
    }
}
