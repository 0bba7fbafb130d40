/*
 * Groups one player's camera pieces: rig, raw image, camera and a point of interest with its goal
 * position and velocity. The constructor locates these from the player index, and it sets the
 * point of interest's goal to its current position with zero velocity.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerCamera
{
    #region Variables

    public int playerIndex;

    public Transform cameraRig;

    public RawImage rawImage;

    public Camera camera;

    public Transform poi;

    public Vector3 poiGoalPosition;

    public Vector3 poiVelocity;

    private const string MultiplayerCameraRigTag = "MultiplayerCameraRig";

    private const string MultiplayerImageTag = "MultiplayerImage";
    
    #endregion

    /// <summary>
    /// Tags are formed by appending the index, so player 1 looks up MultiplayerCameraRig1 and
    /// MultiplayerImage1. The camera is the first Camera found under the rig.
    /// </summary>
    public MultiplayerCamera(Transform poi, int playerIndex)
    {
        this.playerIndex = playerIndex;
        cameraRig = GameObject.FindWithTag($"{MultiplayerCameraRigTag}{playerIndex}").transform;
        rawImage = GameObject.FindWithTag($"{MultiplayerImageTag}{playerIndex}").GetComponent<RawImage>();
        camera = cameraRig.GetComponentInChildren<Camera>();
        this.poi = poi;
        poiGoalPosition = poi.position;
        poiVelocity = Vector3.zero;
    }
}
