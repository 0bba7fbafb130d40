/*
 * The placement preview a player moves around before building. Initialize binds it to a player,
 * subscribes to that player's shadow-move input, and copies the attack range, name and translation
 * key from the target building prefab; OnDisable unsubscribes. Each frame the shadow moves either
 * toward the last clicked world point or by the main stick, and the stick takes over once tilted
 * past 0.1. Each physics step sets isBlocked from the previous step's trigger overlaps and a nav
 * mesh check, then swaps the clear and obstructed visuals to match.
 */
using UnityEngine;

public class BuildingShadow : EntityBase
{
    public bool isBlocked { get; private set; }

    public GameObject clearShadow;
    public GameObject obstructedShadow;

    /// <summary>
    /// True while a clicked target is being pursued; stick input clears it.
    /// </summary>
    private bool _isClickToMove;
    /// <summary>
    /// OnTriggerStay sets this during the physics step, which follows FixedUpdate. FixedUpdate
    /// reads it and then resets it, so each check sees the overlaps from the previous step.
    /// </summary>
    private bool _isBlockedInLastFrame;
    private RangeCircle _rangeCircle;
    private BoxCollider _buildingCollider;
    private Vector2 _moveInput;
    private Vector3 _targetPosition;
    private PawnPlayer _player;

    protected override void Awake()
    {
        base.Awake();
        clearShadow.SetActive(true);
        obstructedShadow.SetActive(false);

        _rangeCircle = GetComponentInChildren<RangeCircle>();
        _buildingCollider = GetComponentInChildren<BoxCollider>();
    }

    public void Initialize(PawnPlayer player, BuildingConfig buildingConfig)
    {
        _player = player;
        _player.inputActionsManager.onBuildingShadowMove += SetBuildShadowDestination;
        var building = buildingConfig.buildingPrefab.GetComponent<Building>();
        _rangeCircle.InitializeCircle(building.minAttackRange, building.maxAttackRange);
        displayName = building.displayName;
        translationKey = building.translationKey;
        base.Initialize();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Requires Initialize to have run, because _player is dereferenced here.
        _player.inputActionsManager.onBuildingShadowMove -= SetBuildShadowDestination;
    }

    protected override void Update()
    {
        base.Update();
        SetCurrentMoveInput();
        MoveShadowToClickPosition();
        MoveShadowByInput();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Nav mesh blocking takes priority. Otherwise the visuals change only when the overlap
        // state differs from isBlocked. For example, if isBlocked is true and no overlap was seen,
        // the clear shadow comes back and isBlocked becomes false.
        if(IsBlockedByNavMesh())
        {
            clearShadow.SetActive(false);
            obstructedShadow.SetActive(true);
            isBlocked = true;
        }
        else if(!isBlocked.Equals(_isBlockedInLastFrame))
        {
            clearShadow.SetActive(!_isBlockedInLastFrame);
            obstructedShadow.SetActive(_isBlockedInLastFrame);
            isBlocked = _isBlockedInLastFrame;
        }

        _isBlockedInLastFrame = false;

    }

    /// <summary>
    /// Any collider staying in a trigger counts as blocking, regardless of its layer.
    /// </summary>
    public void OnTriggerStay(Collider otherCollider)
    {
        _isBlockedInLastFrame = true;
    }

    private void SetBuildShadowDestination()
    {
        if (_player.inputActionsManager.isCursorOverUI)
            return;

        _targetPosition = _player.mouseWorldPosition;
        _isClickToMove = true;
    }

    private void MoveShadowToClickPosition()
    {
        if (_isClickToMove)
        {
            // Moves at movementSpeed units per second and stops exactly on the target. The flag
            // stays set after arrival, so a stick tilted below 0.1 still does nothing.
            transform.position = Vector3.MoveTowards(transform.position, _targetPosition, Time.deltaTime * movementSpeed);
        }
    }

    private void SetCurrentMoveInput()
    {
        // Input is clamped to unit length. The 0.1 threshold is on the stick itself, so it does
        // not depend on speed or frame time.
        _moveInput = (Vector3.ClampMagnitude(_player.inputActionsManager.mainAxis, 1) * Time.deltaTime * movementSpeed);
        
        if (_player.inputActionsManager.mainAxis.magnitude > 0.1f)
            _isClickToMove = false;
    }

    private void MoveShadowByInput()
    {
        // Translate works in local space by default, and the stick's y axis drives the z axis.
        if (!_isClickToMove)
            transform.Translate(new Vector3(_moveInput.x, 0, _moveInput.y));
    }

    private bool IsBlockedByNavMesh()
    {
        // Samples the nav mesh within 1 unit across all areas. Finding no mesh counts as blocked,
        // and so does a hit whose area mask equals RoadMask.
        var isNavMeshFound = UnityEngine.AI.NavMesh.SamplePosition(groundPosition, out UnityEngine.AI.NavMeshHit navMeshHit, 1f, ~0);

        if(isNavMeshFound && navMeshHit.mask.Equals(Extensions.RoadMask))
            return true;

        return ! isNavMeshFound;
    }
}
