using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trail whose length grows with the object's speed, up to _lineLength points.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class LineTrail : MonoBehaviour
{
    [SerializeField]
    private float _velocityForMaxPoints = 30;
    [SerializeField]
    private float _velocityForParticlesActivation = 20;
    [SerializeField]
    private int _lineLength = 10;
    [SerializeField]
    private ParticleSystem _particles;
    [SerializeField]
    private int _skipFrames = 0;

    private int _skipFramesCounter = 0;
    private bool _areParticlesActive = false;
    
    private Vector3 _lastFramePosition = Vector3.zero;

    private LineRenderer _lineRenderer;
    private List<Vector3> _linePointsList;
    private Vector3[] _linePoints;

    private void Awake()
    {
        _linePoints = new Vector3[1];
        _linePointsList = new List<Vector3>();
        _lineRenderer = GetComponent<LineRenderer>();
        _lastFramePosition = transform.position;
    }

    private void Update()
    {
        // Full updates run every _skipFrames + 1 frames. In between, only the head point follows
        // the object.
        if (_skipFramesCounter.Equals(0))
        {
            UpdateLinePoints();
            _skipFramesCounter = _skipFrames;
        }
        else
        {
            _skipFramesCounter -= 1;
            // Index 0 is the newest point, because the array is reversed after each update.
            _linePoints[0] = transform.position;
        }

        _lineRenderer.SetPositions(_linePoints);
    }

    private void UpdateLinePoints()
    {
        int linePointsToSet = _lineLength;

        // Velocity of our "spaceship" (we basically calculate units per second in this class),
        // over the _skipFrames + 1 frames since the last full update.
        float spaceshipVelocity = (transform.position - _lastFramePosition).magnitude / (Time.deltaTime * (_skipFrames + 1));

        // Calculate line points based on our "spaceship" velocity.
        float velocityClamped = Mathf.Clamp01(spaceshipVelocity / _velocityForMaxPoints);
        // With _lineLength 10, _velocityForMaxPoints 30 and a speed of 15, this gives 0.5 * 10 = 5
        // points.
        int lineLengthActual = Mathf.RoundToInt(_lineLength * velocityClamped);
        linePointsToSet = lineLengthActual;

        // Saving transform position for future spaceship velocity calculation.
        _lastFramePosition = transform.position;

        // Particles start once; nothing here stops them again.
        if (_areParticlesActive == false && spaceshipVelocity > _velocityForParticlesActivation)
        {
            _areParticlesActive = true;

            if (_particles)
                _particles.Play();
        }

        // Hide line and stop method execution in case our "spaceship" isn't moving, saving performance.
        if (linePointsToSet.Equals(0))
        {
            _lineRenderer.enabled = false;
            return;
        }

        // Else, keep the line visible and proceed further with our line points calculations.
        _lineRenderer.enabled = true;

        _linePointsList.Add(transform.position);

        // Only one point is dropped per update, so when speed falls the trail shortens one point
        // at a time.
        if (_linePointsList.Count > linePointsToSet)
            _linePointsList.RemoveAt(0);

        _lineRenderer.positionCount = _linePointsList.Count;
        _linePoints = _linePointsList.ToArray();

        // Reversed so the newest position is first, which the head update between frames relies
        // on.
        System.Array.Reverse(_linePoints);
    }
}
