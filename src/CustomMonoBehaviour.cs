/*
 * Adds groundPosition, the world position with its height set to zero.
 */
using UnityEngine;

public class CustomMonoBehaviour : MonoBehaviour
{
    public Vector3 groundPosition => new Vector3(transform.position.x, 0f, transform.position.z);
}
