/*
 * Keeps a static registry of enabled points so that any of them can be found by its inspector-set
 * index. Find returns the first match, or null when no enabled point has that index.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerPoint : MonoBehaviour
{
    [SerializeField]
    private int _index;

    private static List<PlayerPoint> _all = new List<PlayerPoint>();

    private void OnEnable()
    {
        _all.Add(this);
    }

    private void OnDisable()
    {
        _all.Remove(this);
    }

    public static PlayerPoint Find(int index)
    {
        return _all.Find(p => p._index == index);
    }
}
