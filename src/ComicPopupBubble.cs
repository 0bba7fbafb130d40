/*
 * Shows a translated bubble that follows a parent and removes itself. Initialize sets the text and
 * starts a timer whose end fires the animator's Kill trigger, and the animation then calls
 * A_KillBubble to destroy the object.
 */
using System.Collections;
using TMPro;
using Translatrone;
using UnityEngine;

public class ComicPopupBubble : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private Animator _animator;

    private Transform _parent;

    public void Initialize(string text, float time, Transform parent)
    {
        _text.text = text.Translate();
        StartCoroutine(Kill(time));
        _parent = parent;
    }

    private void Update()
    {
        // A destroyed parent tests false, so the bubble then stays where it last was.
        if (_parent)
        {
            transform.position = _parent.position;
        }
    }

    private IEnumerator Kill(float time)
    {
        yield return new WaitForSeconds(time);
        _animator.SetTrigger("Kill");
    }

    // Called by animation
    private void A_KillBubble()
    {
        Destroy(gameObject);
    }
}
