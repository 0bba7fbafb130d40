/*
 * Adds looping motion to a transform each frame while animation is on. The motion combines
 * constant rotation, sine bobbing of local position around the starting point, and sine wobble
 * layered on the accumulated rotation. Start records the starting pose, and Animate switches the
 * motion and can restore that pose.
 */
using UnityEngine;

public class ProceduralAnimation : MonoBehaviour
{
    [SerializeField]
    [Header("General")]
    private bool animateOnStart = true;

    [SerializeField]
    private bool animate;

    // ROTATION

    [Header("Rotation")]
    [SerializeField]
    private Vector3 eulerSpeeds;

    // BOBING with SINE

    [Header("Bobing")]
    [SerializeField]
    private Vector3 sineMovementScale;

    [SerializeField]
    private Vector3 sineMovementSpeed;

    // WOBBLE with SINE

    [Header("Wobble")]
    [SerializeField]
    private Vector3 wobbleEulerScale;

    [SerializeField]
    private Vector3 sineWobbleSpeed;

    private Vector3 wobbleEulers;

    private Vector3 wobbleSine;

    // Bobing

    private Vector3 bobingSine;

    /// <summary>
    /// Bobbing always sets position relative to this point, so the position never drifts.
    /// </summary>
    private Vector3 initialPosition;

    private Vector3 offset;

    /// <summary>
    /// Base rotation: it starts at the starting pose and gains eulerSpeeds times deltaTime each
    /// frame, and the wobble is added on top of it.
    /// </summary>
    private Vector3 initialEulers;

    /// <summary>
    /// Fixed copy of the starting pose, used by reset.
    /// </summary>
    private Vector3 startEulers;

    [Header("Randomisation")]
    [SerializeField]
    private Vector3 scaleRandomisation;

    [SerializeField]
    private Vector3 speedRandomisation;

    public void Start()
    {
        initialPosition = transform.localPosition;
        initialEulers = transform.localEulerAngles;
        startEulers = initialEulers;
        // animateOnStart overrides the serialized animate flag.
        animate = animateOnStart;
    }

    public void Update()
    {
        if (!animate)
        {
            return;
        }
        ProceduralRotation();
        ProceduralBobing();
        // Wobble runs last and writes localRotation from initialEulers, which replaces the Rotate
        // call's result; the spin is kept only because ProceduralRotation also adds it to
        // initialEulers.
        ProceduralWobble();
    }

    public void Animate(bool animate, bool reset = false)
    {
        this.animate = animate;
        // Reset applies only when stopping, and it also discards the rotation accumulated so far.
        if (!animate & reset)
        {
            transform.localPosition = initialPosition;
            initialEulers = startEulers;
            transform.localRotation = Quaternion.Euler(initialEulers);
        }
    }

    private void ProceduralRotation()
    {
        transform.Rotate(eulerSpeeds * Time.deltaTime, Space.Self);
        initialEulers += eulerSpeeds * Time.deltaTime;
    }

    private void ProceduralBobing()
    {
        // Phase comes from Time.time, not from time spent animating, so it jumps after a pause.
        // For example, speed 2 and scale 0.5 give an offset of 0.5·sin(2t), which stays between
        // -0.5 and 0.5.
        bobingSine.x = Mathf.Sin(Time.time * sineMovementSpeed.x);
        bobingSine.y = Mathf.Sin(Time.time * sineMovementSpeed.y);
        bobingSine.z = Mathf.Sin(Time.time * sineMovementSpeed.z);
        offset.x = sineMovementScale.x * bobingSine.x;
        offset.y = sineMovementScale.y * bobingSine.y;
        offset.z = sineMovementScale.z * bobingSine.z;
        transform.localPosition = initialPosition + offset;
    }

    private void ProceduralWobble()
    {
        wobbleSine.x = Mathf.Sin(Time.time * sineWobbleSpeed.x);
        wobbleSine.y = Mathf.Sin(Time.time * sineWobbleSpeed.y);
        wobbleSine.z = Mathf.Sin(Time.time * sineWobbleSpeed.z);
        wobbleEulers.x = wobbleSine.x * wobbleEulerScale.x;
        wobbleEulers.y = wobbleSine.y * wobbleEulerScale.y;
        wobbleEulers.z = wobbleSine.z * wobbleEulerScale.z;
        transform.localRotation = Quaternion.Euler(initialEulers + wobbleEulers);
    }
}
