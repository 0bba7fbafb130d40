/*
 * Repeatedly fires animator triggers at random intervals. Start finds an Animator on this object
 * or a parent and starts one endless coroutine per configured entry. Each coroutine waits a random
 * time from its range and then sets the trigger. The trigger is skipped only while temporaryHold
 * is on and the entry allows skipping.
 */
using System.Collections;
using UnityEngine;

public class ExtraAnimations : MonoBehaviour
{
    [Header("USE THIS WITH ANIMATOR")]
    [SerializeField] private bool temporaryHold = false;
    [SerializeField] private ExtraAnimation[] extraAnimations;

    private Animator anim;

    public void Start()
    {
        anim = GetComponentInParent<Animator>();
        
        for (int i = 0; i < extraAnimations.Length; i++)
        {
            StartCoroutine(Animation(
                extraAnimations[i].trigger,
                extraAnimations[i].timeRange,
                extraAnimations[i].skipOnTemporaryHold));
        }
    }

    private IEnumerator Animation(string trigger, Range timeRange, bool skipOnTemporaryHold)
    {
        while (true)
        {
            yield return new WaitForSeconds(timeRange.RandomFromRange());
            // Skipping does not stop the loop; the coroutine keeps waiting and retries on the next
            // interval.
            if (!(temporaryHold && skipOnTemporaryHold))
            {
                anim.SetTrigger(trigger);
            }
        }
    }
}
