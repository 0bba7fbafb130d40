/*
 * Stores the surface, normal option and layer mask that an object was placed with, so its
 * placement can be recast later; the component removes itself in Awake.
 */
using UnityEngine;

namespace MadSpawner
{
    public class Spawned : MonoBehaviour
    {

        public Transform surface;

        [HideInInspector] public bool useSurfaceNormal;
        [HideInInspector] public LayerMask originalLayermask;

        private void Awake()
        {
            Destroy(this);
        }

        public void Initialize(Transform surface, bool useSurfaceNormal, LayerMask originalLayermask)
        {
            this.useSurfaceNormal = useSurfaceNormal;
            this.surface = surface;
            this.originalLayermask = originalLayermask;
        }

        /// <summary>
        /// Casts a ray from 1000 units above the object, down through the stored mask, and moves
        /// the object to the hit point; with terrainOnly set, only TerrainCollider surfaces are
        /// recast.
        /// </summary>
        public void RecalculatePlacement(bool terrainOnly)
        {
            if (!surface) return;
            if (surface.GetComponent<TerrainCollider>() || !terrainOnly)
            {
                if (Physics.Raycast(transform.position + Vector3.up * 1000f, Vector3.down, out var hit, float.MaxValue, originalLayermask))
                {
                    transform.position = hit.point;
                    if (useSurfaceNormal)
                    {
                        // Points the forward axis along the normal, then the 90° turn about local
                        // X brings the object's up axis onto it.
                        transform.rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
                        transform.Rotate(90f, 0, 0);
                    }
                }
            }
        }

        public void BakeObject()
        {
            DestroyImmediate(this);
        }
    }

    [ExecuteAlways]
    public class Spawner : MonoBehaviour
    {
    }

    public enum SpawnerType
    {
        Prefab3D,
        Prefab2D,
        Sprite2D
    }
}
