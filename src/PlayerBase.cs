/*
 * Moves one player base along a route of waypoints and drives a bar whose meaning changes with the
 * base's state. While the base waits, the bar shows kills toward the current stage. While it
 * moves, the bar shows the travel time left. Initialize groups the level's enemy waves into
 * stages, and UpdateMovementBar counts kills against them. StartMovingToWaypoint asks the NavMesh
 * for a path to the next waypoint in a coroutine, and Update then walks that path corner by corner
 * until the waypoint is reached. Other systems reach the base only through the static instance,
 * and its state round-trips through PlayerBaseData.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class PlayerBase : Building
{
    /// <summary>
    /// The bar is the Y scale of this transform, always kept between 0 and 1.
    /// </summary>
    public SpriteRenderer movementFillImage;
    public AudioClip[] destructionClips;
    public AudioClip[] interactionClips;

    /// <summary>
    /// Index into _temporaryPath of the corner being walked to; each new path resets it to 0.
    /// </summary>
    private int _temporaryPointIndex;

    /// <summary>
    /// _wayTime is the estimated trip time, path length divided by movementSpeed; _currentWayTime
    /// counts it down to drain the bar.
    /// </summary>
    private float _currentWayTime, _wayTime;

    private NavMeshPath _navMeshPath;

    private Transform[] _waypointsPath;

    private Vector3[] _temporaryPath;

    /// <summary>
    /// Kills needed for each movement stage, built by SetMovementData; monsterCountListIndex
    /// selects the current stage.
    /// </summary>
    private List<int> _monsterCountList;

    /// <summary>
    /// Points that failed IsInteractionPointValid at the last refresh; each refresh rechecks them
    /// so they can return.
    /// </summary>
    private List<Transform> _invalidInteractionPoints;

    /// <summary>
    /// Reaching a waypoint ends the move as soon as groundPosition is this close, even if path
    /// corners remain.
    /// </summary>
    private const float WaypointReachedDistance = 2f;

    private const float TemporaryPointReachedDistance = 0.5f;

    private const int WaypointAreaMask = Extensions.RoadMask;

    /// <summary>
    /// Set in Awake, so the last base to awake wins; every static helper below returns early while
    /// it is unset or destroyed.
    /// </summary>
    public static PlayerBase instance { get; private set; }

    public bool isInMotion { get; private set; }

    public int waypointIndex { get; private set; }

    public int killedMonstersAtStage { get; private set; }

    public int monsterCountListIndex { get; private set; }

    //Static properties

    public static Vector3 position
    {
        get
        {
            // Returns the origin when no base exists, so callers need no null check.
            if (instance == false) return Vector3.zero;
            return instance.transform.position;
        }
    }

    //Inherited methods

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        _navMeshPath = new NavMeshPath();
        _monsterCountList = new List<int>();
        _invalidInteractionPoints = new List<Transform>();
    }

    protected override void Update()
    {
        base.Update();
        // Runs before the movement step, so the animator's move flag reflects isInMotion as left
        // by the previous frame.
        ApplyVelocityDependencies();
        UpdateMovementDependencies();
    }

    protected override void ApplyVelocityDependencies()
    {
        base.ApplyVelocityDependencies();
        animator.SetBool(AnimatorMove, isInMotion);
    }

    public override void ReceiveDamage(int armorDamage, int fleshDamage, bool notDamageAnim = true, EntityBase selfDamageEntity = null, bool playDamageAudio = true)
    {
        base.ReceiveDamage(armorDamage, fleshDamage, notDamageAnim, selfDamageEntity, playDamageAudio);
        // Any damage, whatever its amount, sets the no-base-damage achievement state to false.
        GameAchievementsManager.SetAchievementState(GameAchievementType.NoBaseDamage, false);
    }

    public override void DestroyEntity()
    {
        base.DestroyEntity();
        LevelManager.ShowLevelLoseScreen();
        AudioManager.PlayAudioClip(destructionClips, false, 1, groundPosition);
    }

    //Custom methods

    public static void Initialize(Transform[] waypointsPath)
    {
        if (instance == false)
        {
            return;
        }
        // Runs the inherited Initialize first, then builds the stage totals from the current
        // level's waves, before the route is stored.
        instance.Initialize();
        instance.SetMovementData(GameManager.currentLevelConfig.enemyWaves);
        instance._waypointsPath = waypointsPath;
    }

    public static void UpdateMovementBar()
    {
        if (instance == false)
        {
            return;
        }
        instance.killedMonstersAtStage++;
        // Once the last stage is finished, the index has run one past the end; clamping it sends
        // extra kills to the final stage's total.
        instance.monsterCountListIndex = Mathf.Clamp(instance.monsterCountListIndex, 0, instance._monsterCountList.Count - 1);
        var monsterCount = instance._monsterCountList[instance.monsterCountListIndex];
        // With a stage of 8 monsters, the 2nd kill sets the bar to 2/8 = 0.25; Clamp01 caps it at
        // 1.
        instance.movementFillImage.transform.localScale = new Vector3(1, Mathf.Clamp01((float) instance.killedMonstersAtStage / monsterCount), 1);
        // Only an exact match ends the stage: the count resets and the next stage begins, while
        // the bar stays full until the next kill or move.
        if (monsterCount - instance.killedMonstersAtStage == 0)
        {
            instance.killedMonstersAtStage = 0;
            instance.monsterCountListIndex++;
        }
    }

    /// <summary>
    /// Sums enemyCount into one entry per stage, opening a new entry before each wave whose
    /// movePlayerBase is set. For example, waves of 5, 3 and 4 where only the third is flagged give
    /// [8, 4]. The first wave's flag is never read, and the stage index is borrowed as a cursor and
    /// then reset to 0.
    /// </summary>
    private void SetMovementData(EnemyWave[] enemyWaves)
    {
        // Seeds one stage, so an empty wave array still yields [0].
        _monsterCountList.Add(0);
        for (var i = 0; i < enemyWaves.Length; i++)
        {
            _monsterCountList[monsterCountListIndex] += enemyWaves[i].enemyCount;
            if (i + 1 < enemyWaves.Length && enemyWaves[i + 1].movePlayerBase)
            {
                _monsterCountList.Add(0);
                monsterCountListIndex++;
            }
        }
        monsterCountListIndex = 0;
    }

    public static void StartMovingToWaypoint()
    {
        if (instance == false)
        {
            return;
        }
        if (instance.isDestroyed == false)
        {
            instance.StartCoroutine(instance.CalculatePathToWaypoint());
        }
    }

    public static void InvokeInteractionTrigger()
    {
        if (instance == false)
        {
            return;
        }
        instance.animator.SetTrigger(AnimatorInteract);
        AudioManager.PlayAudioClip(instance.interactionClips, false, 1, instance.groundPosition);
    }

    public static void InvokeCelebratingTrigger()
    {
        if (instance == false)
        {
            return;
        }
        instance.animator.SetTrigger(AnimatorCelebrating);
    }

    //Intent methods

    private void UpdateMovementDependencies()
    {
        // Active only between a complete path being found and the waypoint being reached.
        if (isInMotion == false) return; 
        var deltaTime = Time.deltaTime;
        _currentWayTime -= deltaTime;
        // For example, a 12-unit path at speed 3 gives 4 s, so after 1 s the bar reads 0.75;
        // Clamp01 holds it at 0 if the trip runs long.
        instance.movementFillImage.transform.localScale = new Vector3(1, Mathf.Clamp01(_currentWayTime / _wayTime), 1);
        if (Vector3.Distance(_waypointsPath[waypointIndex].position, groundPosition) < WaypointReachedDistance)
        {
            waypointIndex++;
            instance.movementFillImage.transform.localScale = new Vector3(1, 0, 1);
            // Clamping keeps the index at the last waypoint once the route ends, so later moves
            // target that waypoint again.
            waypointIndex = Mathf.Clamp(waypointIndex, 0, _waypointsPath.Length - 1);
            isInMotion = false;
            audioSource.mute = true;
            RefreshInteractionPoints();
            TutorialManager.OnPlayerBasePathCompleted();
        }
        else
        {
            // Reaching a corner only advances the index, and movement resumes next frame; the
            // clamp keeps the last corner as the target.
            if (Vector3.Distance(_temporaryPath[_temporaryPointIndex], groundPosition) < TemporaryPointReachedDistance)
            {
                _temporaryPointIndex++;
                _temporaryPointIndex = Mathf.Clamp(_temporaryPointIndex, 0, _temporaryPath.Length - 1);
                return;
            }
            transform.position = Vector3.MoveTowards(transform.position, _temporaryPath[_temporaryPointIndex], deltaTime * movementSpeed);
        }
    }

    private void RefreshInteractionPoints()
    {
        // Valid points from both lists become the new interactionPoints, active ones first, and
        // invalid points from both lists are parked; a point can therefore return once it is valid
        // again.
        var correctInteractionPoints = interactionPoints.FindAll(p => IsInteractionPointValid(p));
        var correctInvalidInteractionPoints = _invalidInteractionPoints.FindAll(p => IsInteractionPointValid(p));
        // Must be built before interactionPoints is replaced, because it reads the old list.
        _invalidInteractionPoints = interactionPoints.Except(correctInteractionPoints).Concat(_invalidInteractionPoints.Except(correctInvalidInteractionPoints)).ToList();
        interactionPoints = correctInteractionPoints.Concat(correctInvalidInteractionPoints).ToList();
    }

    private IEnumerator CalculatePathToWaypoint()
    {
        _temporaryPointIndex = 0;
        // The base's own obstacle is off while the path is queried and is switched back on at the
        // end, whether or not a path is found.
        navMeshObstacle.enabled = false;
        yield return new WaitWhile(() => navMeshObstacle.enabled);
        // If no complete path is found, the base stays still and not in motion: a partial path
        // would end short of the waypoint and leave the base in motion for good.
        if (NavMesh.CalculatePath(groundPosition, _waypointsPath[waypointIndex].position, WaypointAreaMask, _navMeshPath)
            && _navMeshPath.status == NavMeshPathStatus.PathComplete)
        {
            SetTemporaryPath(_navMeshPath.corners);
            // The bar refills at the start of each move and then drains over the estimated time.
            instance.movementFillImage.transform.localScale = new Vector3(1, 1, 1);
            _wayTime = _currentWayTime = _temporaryPath.GetPathDistance() / movementSpeed;
            isInMotion = true;
            audioSource.mute = false;
        }
        navMeshObstacle.enabled = true;
    }

    private void SetTemporaryPath(Vector3[] navMeshPathCorners)
    {
        _temporaryPath = new Vector3[navMeshPathCorners.Length];
        for (var i = 0; i < _temporaryPath.Length; i++)
        {
            _temporaryPath[i] = navMeshPathCorners[i];
        }
    }

    /// <summary>
    /// Expects Initialize to have built _monsterCountList already, since the saved stage index is
    /// checked against it.
    /// </summary>
    public void LoadPlayerBaseState(PlayerBaseData levelPlayerBase)
    {
        waypointIndex = levelPlayerBase.waypointIndex;
        killedMonstersAtStage = levelPlayerBase.killedMonstersCount;
        monsterCountListIndex = levelPlayerBase.monsterCountListIndex;
        // Assumes the base is at full health and applies the difference: a saved 70 of 100 gives
        // ModifyHealth(-30).
        ModifyHealth(-(maxHealth - levelPlayerBase.health));
        // A saved index past the last stage means every stage is done, so the bar shows full.
        if (monsterCountListIndex < _monsterCountList.Count)
        {
            var movementFillImageLength = Mathf.Clamp01((float) killedMonstersAtStage / _monsterCountList[monsterCountListIndex]);
            movementFillImage.transform.localScale = new Vector3(1, movementFillImageLength, 1);
        }
        else
        {
            movementFillImage.transform.localScale = Vector3.one;
        }
        // Only X and Z are saved, so the height is set to 0.
        transform.position = new Vector3(levelPlayerBase.x, 0, levelPlayerBase.z);
        RefreshInteractionPoints();
    }

    public static void SpawnEarlyWavePrize()
    {
        if (instance == false)
        {
            return;
        }
        // Spawns a single Slime pickup holding 1 unit at a random interaction point.
        var pickupPrefab = GameManager.GetItemPrefab(ResourceType.Slime, false);
        var interactionPoint = instance.interactionPoints.RandomElement(null);
        var pickup = Instantiate(pickupPrefab, interactionPoint.position, Quaternion.identity).GetComponent<Item>();
        pickup.Initialize(new ResourcePackage(ResourceType.Slime, 1));
    }
}
