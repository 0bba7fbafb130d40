/*
 * Moves a transform around its starting local position along a separate Perlin noise walk on each
 * axis. The constructor fixes a randomised amplitude and two scroll speeds per axis. Each
 * UpdatePosition call advances the noise coordinates by speed times deltaTime and rewrites the
 * local position, so the caller must invoke it every frame for the motion to continue.
 */
using UnityEngine;

public class Cloud
{
    private Transform _body;

    private Vector3 _distance;
    private Vector3 _initialPosition;

    private Vector2 _xTimer;
    private Vector2 _xSpeed;
    private Vector2 _yTimer;
    private Vector2 _ySpeed;
    private Vector2 _zTimer;
    private Vector2 _zSpeed;

    public Cloud (Transform body, Vector3 maxDistance, Range speed)
    {
        _body = body;
        _initialPosition = body.localPosition;

        // Each amplitude is scaled by a random 0.8 to 1.2, so a maxDistance.x of 10 gives between
        // 8 and 12.
        _distance.x = maxDistance.x * UnityEngine.Random.Range(0.8f, 1.2f);
        _distance.y = maxDistance.y * UnityEngine.Random.Range(0.8f, 1.2f);
        _distance.z = maxDistance.z * UnityEngine.Random.Range(0.8f, 1.2f);

        _xSpeed = new Vector2(speed.RandomFromRange(), speed.RandomFromRange());
        _ySpeed = new Vector2(speed.RandomFromRange(), speed.RandomFromRange());
        _zSpeed = new Vector2(speed.RandomFromRange(), speed.RandomFromRange());
    }

    public void UpdatePosition (float deltaTime)
    {
        Vector3 finalPosition = new Vector3();

        _xTimer.x += _xSpeed.x * deltaTime;
        _xTimer.y += _xSpeed.y * deltaTime;
        // Centring and doubling maps noise of about 0..1 to about -1..1, so a sample of 0.75 with
        // distance 10 gives an offset of 5.
        finalPosition.x = ((Mathf.PerlinNoise(_xTimer.x, _xTimer.y) - 0.5f) * 2f) * _distance.x;

        _yTimer.x += _ySpeed.x * deltaTime;
        _yTimer.y += _ySpeed.y * deltaTime;
        finalPosition.y = ((Mathf.PerlinNoise(_yTimer.x, _yTimer.y) - 0.5f) * 2f) * _distance.y;

        _zTimer.x += _zSpeed.x * deltaTime;
        _zTimer.y += _zSpeed.y * deltaTime;
        finalPosition.z = ((Mathf.PerlinNoise(_zTimer.x, _zTimer.y) - 0.5f) * 2f) * _distance.z;

        _body.localPosition = _initialPosition + finalPosition;
    }
}
