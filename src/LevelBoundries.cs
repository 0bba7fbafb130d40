/*
 * Registers each enabled boundary in a static list and derives axis-aligned X/Z limits from its
 * editable corner points, ignoring Y. GetWithTag finds the first boundary with a tag and
 * recomputes its limits on every read.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelBoundaries : MonoBehaviour
{
    public Color faceColor = Color.white;
    public Color outlineColor = Color.black;

    [HideInInspector]
    public LevelBoundryValues bounds;

    [HideInInspector]
    public Vector3[] points = new Vector3[]
    {
        new Vector3(0, 0, 20), new Vector3(20, 0, 0),
        new Vector3(0, 0, -20), new Vector3(-20, 0, 0)
    };

    private static List<LevelBoundaries> _all = new List<LevelBoundaries>();

    public LevelBoundryValues levelBoundryValues
    {
        get
        {
            CalculateBounds();
            return bounds;
        }
    }

    private void OnEnable()
    {
        _all.Add(this);
    }

    private void OnDisable()
    {
        _all.Remove(this);
    }

    public void CalculateBounds()
    {
        // The minimum fields start at float.MaxValue and the maximum fields at float.MinValue, so
        // the first point sets all four; the default points give -20 to 20 on both X and Z.
        var tempBounds = new LevelBoundryValues();

        foreach (var p in points)
        {
            if (p.x > tempBounds.maxX) tempBounds.maxX = p.x;
            if (p.x < tempBounds.minX) tempBounds.minX = p.x;
            if (p.z > tempBounds.maxZ) tempBounds.maxZ = p.z;
            if (p.z < tempBounds.minZ) tempBounds.minZ = p.z;
        }

        // The existing bounds object is kept while its values are unchanged, so callers holding it
        // keep the same instance.
        if (bounds == null ||
            bounds.minX != tempBounds.minX || bounds.maxX != tempBounds.maxX || bounds.minZ != tempBounds.minZ || bounds.maxZ != tempBounds.maxZ)
            bounds = tempBounds;
    }

    public static LevelBoundryValues GetWithTag(string tag)
    {
        return _all.Find(b => b.CompareTag(tag)).levelBoundryValues;
    }
}

public class LevelBoundryValues
{
    public float maxX;
    public float minX;
    public float maxZ;
    public float minZ;

    public LevelBoundryValues()
    {
        maxX = float.MinValue;
        minX = float.MaxValue;
        maxZ = float.MinValue;
        minZ = float.MaxValue;
    }
}
