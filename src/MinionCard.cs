using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD card of one minion. The Image is taken from the first matching child and shows the minion's
/// sprite for its current MinionCardState, so the sprites are ordered Free, Busy, Stunned.
/// </summary>
public class MinionCard : MonoBehaviour
{
    public int index { get; private set; }

    private Image _image;
    private Sprite[] _sprites;

    private void Awake()
    {
        _image = GetComponentInChildren<Image>();
    }

    /// <summary>
    /// The first sprite is shown once the minion sets its first state, which its Initialize does
    /// at once (Free).
    /// </summary>
    public void Initialize(int index, Sprite[] sprites)
    {
        this.index = index;
        _sprites = sprites;
    }

    /// <summary>
    /// state is a MinionCardState value, used as the index into the sprites.
    /// </summary>
    public void SwitchState(int state)
    {
        _image.sprite = _sprites[state];
    }
}
