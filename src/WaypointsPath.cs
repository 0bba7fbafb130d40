/*
 * Defines a path whose points are its direct children in hierarchy order. In Awake it registers
 * with WaypointsManager, as the player-base path when tagged "PlayerBasePath" and as a monster
 * path otherwise. In the editor it draws the points and, optionally, lines to the player base and
 * the monster base.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

public class WaypointsPath : MonoBehaviour
{
    #region Properties

    public int pathIndex => _pathIndex;
    public Building monsterBase => _monsterBase;
    public Transform[] points { get; private set; }

    #endregion
    
    #region Variables

    [SerializeField] private bool _drawGizmos;
    [SerializeField, Range(0.5f, 1.5f)] private float _gizmosSphereSize = 1f;
    [SerializeField] private Color _gizmosColor = new Color(0.737f, 1f, 0f);
    [SerializeField] private Building _monsterBase;
    [SerializeField] private int _pathIndex;
    [SerializeField] private bool _drawPlayerBaseGizmos;
    [SerializeField] private bool _drawMonsterBaseGizmos;
    [SerializeField] private bool _drawlabels;
    
    private Transform _playerBase;
    

    #endregion

    #region Methods

    private void Awake()
    {
        // Label drawing is switched off whenever the object wakes.
        _drawlabels = false;
        
        SetPathPoints();
        
        if (!CompareTag("PlayerBasePath")) 
            WaypointsManager.AddPath(this);
        else
            WaypointsManager.SetPlayerBasePath(this);
    }

    private void OnDrawGizmos()
    {
        if (!_drawGizmos) return;

        // Points are re-read at every gizmo draw, so the preview follows edits to the hierarchy.
        SetPathPoints();
        Gizmos.color = _gizmosColor;

        for (var i = 0; i < points.Length; i++)
        {
            // Each point gets a line to the next one; the last point gets only a sphere.
            if (i < points.Length - 1 && points.Length >= 2)
                Gizmos.DrawLine(points[i].position, points[i + 1].position);
            
            Gizmos.DrawSphere(points[i].position, _gizmosSphereSize);
        }

        // The object tagged "PlayerBase" is looked up while none is cached.
        if (Equals(_playerBase, null))
            _playerBase = GameObject.FindWithTag("PlayerBase")?.transform;
        
        if (_drawPlayerBaseGizmos && _playerBase && points.Length > 0)
        {
            // The last point links to the player base, and the first point links to the monster
            // base below.
            Gizmos.DrawLine(points[^1].position, _playerBase.position);
            Gizmos.DrawSphere(_playerBase.position, _gizmosSphereSize);
        }

        if (_drawMonsterBaseGizmos && _monsterBase && points.Length > 0)
        {
            Gizmos.DrawLine(points[0].position, _monsterBase.transform.position);
            Gizmos.DrawSphere(_monsterBase.transform.position, _gizmosSphereSize);
        }
    }

    public void SetPathPoints()
    {
        // The array is rebuilt at the current child count each time.
        points = new Transform[transform.childCount];
        for (var i = 0; i < points.Length; i++)
        {
            points[i] = transform.GetChild(i);
        }
    }

    #endregion
}
