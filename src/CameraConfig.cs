/*
 * Holds camera tuning values as an asset made from the editor's Create menu; it has only public
 * fields and no logic.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CameraConfig", menuName = "BrineTia/Camera Config", order = 1)]
public class CameraConfig : ScriptableObject
{
    #region Variables

    public int initialZoomLevel;
    
    public CameraZoom[] cameraZooms;

    public float baseMovementSpeed;

    public float rotateDrag;

    public float maxRotationElasticity;

    public float rotationSpeed;

    public float clampDistance;
    
    #endregion
}
