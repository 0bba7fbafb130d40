/*
 * Moves the object to the groundPosition supplied by its base class.
 */
using UnityEngine;

public class GroundPatch : CustomMonoBehaviour
{
    public void PlaceOnGround()
    {
        transform.position = groundPosition;
    }
}
