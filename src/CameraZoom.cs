/*
 * Holds one serializable zoom step: camera distance, rig tilt and speed multiplier.
 */
using System;

[Serializable]
public class CameraZoom
{
    public float cameraZPosition;
    public float rigXRotation;
    public float speedMultiplier;
}
