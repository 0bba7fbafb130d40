/*
 * Static registry of waypoint paths: monster paths are listed, and one player-base path is held
 * separately. The execution order of -10 lets its Awake create the list before default-order
 * WaypointsPath instances register in theirs.
 */
using System.Collections.Generic;
using UnityEngine;

[DefaultExecutionOrder(-10)]
public class WaypointsManager : MonoBehaviour
{
    #region Static Properties

    public static WaypointsPath playerBasePath => _instance?._playerBasePath;
    
    #endregion

    #region Variables

    private static WaypointsManager _instance;

    private WaypointsPath _playerBasePath;
    private List<WaypointsPath> _waypointsPaths;

    #endregion

    private void Awake()
    {
        _instance = this;
        _waypointsPaths = new List<WaypointsPath>();
    }

    public static void AddPath(WaypointsPath waypointsPath)
    {
        _instance._waypointsPaths.Add(waypointsPath);
    }

    public static void SetPlayerBasePath(WaypointsPath path)
    {
        _instance._playerBasePath = path;
    }

    public static WaypointsPath GetWaypointsPath(Building monsterBase, int pathIndex)
    {
        if (!monsterBase) return null;
        // Returns null when the base is missing or no paths are registered.
        if (_instance._waypointsPaths.Count == 0) return null; 
        
        // A pathIndex of -1 picks a random path among those belonging to the base. Any other index
        // returns the first path matching both the base and the index, or null if none matches.
        return pathIndex == -1 ? 
            _instance._waypointsPaths.FindAll(p => p.monsterBase == monsterBase).RandomElement() :
            _instance._waypointsPaths.Find(p => p.monsterBase == monsterBase && p.pathIndex == pathIndex);

    }
}
