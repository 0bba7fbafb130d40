/*
 * Plays UI button sounds. Select sounds play on selection only when a gamepad is in use, and
 * always on pointer enter; press sounds play on button down.
 */
using UnityEngine;

public class Clicker : MonoBehaviour
{
    [SerializeField] AudioClip[] _btnSelects;
    [SerializeField] AudioClip[] _btnPresses;

    public void BtnSelect()
    {
        if(InputActionsManager.instance.isGamepad)
            AudioManager.PlayAudioClip(_btnSelects);
    }

    public void BtnEnter()
    {
        AudioManager.PlayAudioClip(_btnSelects);
    }

    public void BtnDown()
    {
        AudioManager.PlayAudioClip(_btnPresses);
    }
}
