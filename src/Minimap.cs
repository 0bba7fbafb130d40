/*
 * Runs a top-down minimap camera that follows one or two assigned transforms and spawns minimap
 * icons for entities. Each frame, Update moves the camera toward the targets' midpoint and then,
 * with two targets, sets the orthographic size so both fit. The followed position is eased with
 * SmoothDamp and clamped to boundary values fetched by tag in Start. The static AssignTarget and
 * GetMinimapIcon reach the scene's instance through _instance, so they rely on Awake having run.
 */
using UnityEngine;

public class Minimap : MonoBehaviour
{
    #region PROPERTIES

    #region STATIC PROPERTIES

    /// <summary>
    /// Assigned in Awake; the static methods dereference it without checking, so a Minimap must
    /// have awoken before they are called.
    /// </summary>
    private static Minimap _instance;

    #endregion

    #region PRIVATE SERIALIZED AND NON SERIALIZED FIELDS

    [SerializeField]
    private MinimapIconsLibrary _minimapIconsLibrary;
    [SerializeField]
    private Range _orthoRange;
    [SerializeField]
    private float _orthoDampers;

    private Camera _minimapCamera;
    private Transform _target0;
    private Transform _target1;
    /// <summary>
    /// SmoothDamp's running velocity, kept across frames so the follow eases instead of jumping.
    /// </summary>
    private Vector3 _followVelocity;
    private LevelBoundryValues _levelBoundryValues;

    #endregion

    #endregion

    #region METHODS

    #region UNITY BEHAVIOUR METHODS

    private void Awake()
    {
        _instance = this;
        _minimapCamera = GetComponent<Camera>();
    }

    private void Start()
    {
        _levelBoundryValues = LevelBoundaries.GetWithTag("MinimapBoundaries");
    }

    private void Update()
    {
        FollowTarget(GetTargetPosition());
        SetOrthographicSize();
    }

    #endregion

    /// <summary>
    /// Height is pinned to 10 for every target, and two targets give their midpoint: x 0 and 10
    /// yield x 5. With no target the origin is returned, but FollowTarget then leaves the camera
    /// where it is.
    /// </summary>
    private Vector3 GetTargetPosition()
    {
        if (!_target0)
        {
            return Vector3.zero;
        }

        if(!_target1)
        {
            return new Vector3(_target0.position.x, 10f, _target0.position.z);
        }

        return (new Vector3(_target0.position.x, 10f, _target0.position.z) + new Vector3(_target1.position.x, 10f, _target1.position.z)) * 0.5f;
    }

    private void FollowTarget(Vector3 targetPosition)
    {
        if (!_target0)
        {
            return;
        }

        // Fixed 0.2 s smooth time; clamping happens after smoothing, so the camera stops at the
        // boundary edge rather than easing past it.
        Vector3 newPosition = Vector3.SmoothDamp(transform.position, targetPosition, ref _followVelocity, 0.2f);
        ClampCameraPosition(ref newPosition);
        transform.position = newPosition;
    }

    /// <summary>
    /// The first call fills _target0; every later call overwrites _target1, so a third target
    /// replaces the second.
    /// </summary>
    public static void AssignTarget(Transform newTarget)
    {
        if (_instance._target0)
        {
            _instance._target1 = newTarget;
        }
        else
        {
            _instance._target0 = newTarget;
        }
    }

    /// <summary>
    /// Zooms only with two targets, sizing the view from the larger of the x and z spreads.
    /// Example: spreads 12 and 20 with dampers 4 give (20 + 4) / 2 = 12, then clamped into
    /// _orthoRange.
    /// </summary>
    private void SetOrthographicSize()
    {
        if(!_target0 || !_target1)
        {
            return;
        }

        float distX = Mathf.Abs(_target0.position.x - _target1.position.x);
        float distZ = Mathf.Abs(_target0.position.z - _target1.position.z);

        if(distZ > distX)
        {
            distX = distZ;
        }

        _minimapCamera.orthographicSize = Mathf.Clamp((distX + _orthoDampers) / 2f, _orthoRange.from, _orthoRange.to);
    }

    /// <summary>
    /// Uses the first library entry that lists the entity's type. For buildings, that entry must
    /// also list the building type. The icon lies flat (90° about x), is parented to the entity and
    /// sits 2 units above it. Returns null with a warning when no entry matches.
    /// </summary>
    public static GameObject GetMinimapIcon(EntityBase entity)
    {
        foreach (MinimapIcon mmIcon in _instance._minimapIconsLibrary.minimapIcons)
        {
            if (_instance.IsProperEntityType(entity, mmIcon.entityTypes))
            {
                if (entity.entityType.IsBuilding() == false || _instance.IsProperBuildingType(entity, mmIcon.buildingTypes))
                {
                    GameObject iconObject = Instantiate(mmIcon.iconPrefab, Vector3.zero, Quaternion.Euler(90f, 0f, 0f), entity.transform);
                    iconObject.transform.localPosition = new Vector3(0f, 2f, 0f);
                    return iconObject;
                }
            }
        }

        Debug.LogWarning("Minimap icon not found!");
        return null;
    }

    private void ClampCameraPosition(ref Vector3 newPosition)
    {
        // Without boundary values the smoothed position is used unclamped; y is never clamped.
        if (_levelBoundryValues == null)
        {
            return;
        }

        newPosition.x = Mathf.Clamp(newPosition.x, _levelBoundryValues.minX, _levelBoundryValues.maxX);
        newPosition.z = Mathf.Clamp(newPosition.z, _levelBoundryValues.minZ, _levelBoundryValues.maxZ);
    }

    private bool IsProperEntityType(EntityBase entity, EntityType[] entityTypes)
    {
        foreach (EntityType entityType in entityTypes)
        {
            if (entityType == entity.entityType)
            {
                return true;
            }
        }

        return false;
    }

    private bool IsProperBuildingType(EntityBase entity, BuildingType[] buildingTypes)
    {
        Building building = entity as Building;

        foreach (BuildingType buildingType in buildingTypes)
        {
            if (buildingType == building.buildingType)
            {
                return true;
            }
        }

        return false;
    }

    #endregion
}

[System.Serializable]
public class MinimapIcon
{
    public EntityType[] entityTypes;
    public BuildingType[] buildingTypes;
    public GameObject iconPrefab;
}
