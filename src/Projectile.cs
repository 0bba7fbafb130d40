/*
 * One behaviour covers several projectile kinds, chosen by _type. Player shots, arrows, fireballs
 * and monster shots fly straight and test for entity hits each physics step. The grenade flies a
 * sine arc and damages every eligible monster near its target when it lands. Each
 * InitializeProjectile overload funnels into the full one, which sets damage, speed, lifetime and
 * direction. A hit, landing or expiry ends in DestroyProjectile, which places area debuffs,
 * particles and the poison puddle call before the object goes.
 */
using UnityEngine;

public class Projectile : CustomMonoBehaviour
{
    public float speed => _speed;

    public float lifeTime => _lifeTime;

    [SerializeField]
    private ProjectileType _type;

    [SerializeField]
    private int _armorDamage;

    [SerializeField]
    private int _fleshDamage;

    [SerializeField]
    private float _speed;

    /// <summary>
    /// Grenade only: how close to the target counts as landing.
    /// </summary>
    [SerializeField]
    [Range(0.1f, 2)]
    private float _distanceToRegisterHit = 1;

    [SerializeField]
    [Range(2, 7)]
    private float _lifeTime = 5;

    /// <summary>
    /// Scales the grenade's arc height by the throw distance, and also divides the launch height
    /// when the starting phase is computed.
    /// </summary>
    [SerializeField]
    [Range(1, 2)]
    private float _heightModifier = 1.5f;

    /// <summary>
    /// Grenade blast radius.
    /// </summary>
    [SerializeField]
    [Range(0f, 8f)]
    private float _range = 5;

    [SerializeField]
    private SpriteRenderer _animatedSprite;

    [SerializeField]
    private GameObject _hitParticlesPrefab;

    [SerializeField]
    private DebuffParameters[] _debuffsParameters;

    /// <summary>
    /// _alreadyHit stops a second hit between the first and the object's removal; _hasAreaEffect
    /// moves debuffs from the hit entity to the impact point.
    /// </summary>
    private bool _alreadyHit, _hasAreaEffect;

    private EntityBase _initialEntity;

    private Camera _worldCamera;

    /// <summary>
    /// Layers the hit raycast may strike, derived from this object's own layer.
    /// </summary>
    private int _projectileLayerMask;

    private Vector3 _direction;

    private Vector3 _targetPosition;

    /// <summary>
    /// Grenade arc state: _projectileStep is the sine phase in radians, and it reaches π at the
    /// target.
    /// </summary>
    private float _initialDistanceToTarget, _currentLifeTime, _projectileStep;

    private MonsterStageType[] _targetableMonsterStages;

    private const float RotationSpeed = 250f;

    private const float HitParticlesLifeTime = 10f;

    private const float RaycastDistance = 1000f;

    //Inherited methods

    private void Awake()
    {
        _worldCamera = Camera.main;
        _projectileLayerMask = gameObject.layer.GetLayerMaskForProjectile();
        // Read once from the serialized debuffs; InitializeProjectile may replace
        // _debuffsParameters but does not recompute this flag.
        _hasAreaEffect = _debuffsParameters.Any(d => d.type == DebuffEffectType.Area);
    }

    private void Update()
    {
        switch (_type)
        {
            case ProjectileType.PlayerProjectile:
                MoveProjectileStraight();
                RotatePlayerProjectile();
                break;
            case ProjectileType.PrickerArrow:
            case ProjectileType.DragonFireball:
            case ProjectileType.MonsterProjectile:
                MoveProjectileStraight();
                DetectGroundHit();
                break;
            case ProjectileType.BoomerGrenade:
                MoveProjectileParabolic();
                DetectAreaHit();
                break;
        }
        // Every type has a lifetime, so a shot that never hits is still removed.
        _currentLifeTime -= Time.deltaTime;
        if (_currentLifeTime <= 0)
        {
            DestroyProjectile();
        }
    }

    private void FixedUpdate()
    {
        switch (_type)
        {
            case ProjectileType.PrickerArrow:
            case ProjectileType.DragonFireball:
            case ProjectileType.PlayerProjectile:
            case ProjectileType.MonsterProjectile:
                // The grenade is left out, because it deals damage only through DetectAreaHit.
                DetectEntityHit();
                break;
        }
    }

    //Custom methods

    private void DetectEntityHit()
    {
        if (_alreadyHit) return;
        RaycastHit hit;
        var screenPoint = _worldCamera.WorldToScreenPoint(transform.position);
        // The ray runs from the camera through the projectile's screen position, so it strikes
        // whatever is drawn under the projectile, not what the projectile touches in 3D.
        var ray = _worldCamera.ScreenPointToRay(screenPoint);
        if (Physics.Raycast(ray, out hit, RaycastDistance, _projectileLayerMask))
        {
            // GetComponentInParent lets a child collider count as its entity.
            var entity = hit.collider.GetComponentInParent<EntityBase>();
            if (entity)
            {
                _alreadyHit = true;
                // Unity's Destroy takes effect at the end of the frame, so damage and debuffs
                // below still run on a live object.
                DestroyProjectile(entity);
                DamageTargetEntity(entity);
            }
        }
    }

    private void DamageTargetEntity(EntityBase hitEntity)
    {
        switch (_type)
        {
            case ProjectileType.DragonFireball:
                // A fireball hit passes no source and plays no damage sound.
                hitEntity.ReceiveDamage(_armorDamage, _fleshDamage, hitEntity.isFrozenMovement, null, false);
                break;
            case ProjectileType.MonsterProjectile:
                // Monster shots use a different ReceiveDamage overload that takes flesh damage
                // only and records the shooter as the source.
                hitEntity.ReceiveDamage(_fleshDamage, hitEntity.isFrozenMovement, _initialEntity);
                break;
            default:
                hitEntity.ReceiveDamage(_armorDamage, _fleshDamage, hitEntity.isFrozenMovement);
                break;
        }
        // A player shot carrying a Stun debuff applies only the stun here; area debuffs are always
        // left to DestroyProjectile.
        if (TryActivatePlayerStun(hitEntity) == false)
        {
            if (_hasAreaEffect == false)
            {
                DebuffManager.ActivateOrRenewEffect(_debuffsParameters, hitEntity, default);
            }
        }
    }

    private bool TryActivatePlayerStun(EntityBase hitEntity)
    {
        if (_type.IsPlayerProjectile() == false) return false;
        var stunDebuffParameters = _debuffsParameters.Find(d => d.type == DebuffEffectType.Stun);
        if (stunDebuffParameters == null) return false;
        DebuffManager.ActivatePlayerStun(_type, hitEntity, stunDebuffParameters);
        return true;
    }

    public void InitializeProjectile(Vector3 targetPosition, float lifeTime, float speed)
    {
        // Keeps the serialized damage and replaces only the lifetime and speed.
        InitializeProjectile(targetPosition, lifeTime, speed, _armorDamage, _fleshDamage);
    }

    public void InitializeProjectile(Vector3 targetPosition, int armorDamage, int fleshDamage, DebuffParameters[] debuffsParameters)
    {
        InitializeProjectile(targetPosition, _lifeTime, _speed, armorDamage, fleshDamage, null, debuffsParameters);
    }

    public void InitializeProjectile(Vector3 targetPosition, int fleshDamage, EntityBase entity, DebuffParameters[] debuffsParameters)
    {
        InitializeProjectile(targetPosition, _lifeTime, _speed, 0, fleshDamage, entity, debuffsParameters);
    }

    public void InitializeProjectile(Vector3 targetPosition, int armorDamage, int fleshDamage, DebuffParameters[] debuffsParameters, MonsterStageType[] targetableMonsterStages, float heightOffset)
    {
        InitializeProjectile(targetPosition, _lifeTime, _speed, armorDamage, fleshDamage, null, debuffsParameters, targetableMonsterStages, heightOffset);
    }

    public void InitializeProjectile(Vector3 targetPosition, float lifeTime, float speed, int armorDamage, int fleshDamage, EntityBase entity = null, DebuffParameters[] debuffsParameters = null, MonsterStageType[] targetableMonsterStages = null, float heightOffset = 0f)
    {
        _armorDamage = armorDamage;
        _fleshDamage = fleshDamage;
        _initialEntity = entity;
        _targetPosition = targetPosition;
        _speed = speed;
        _lifeTime = lifeTime;
        _currentLifeTime = _lifeTime;
        // A null or empty array keeps the serialized debuffs.
        if (debuffsParameters != null && debuffsParameters.Length > 0)
        {
            _debuffsParameters = debuffsParameters;
        }
        switch (_type)
        {
            case ProjectileType.BoomerGrenade:
                _targetableMonsterStages = targetableMonsterStages;
                _direction = Vector3.Normalize(targetPosition - transform.position);
                _initialDistanceToTarget = Vector3.Distance(transform.position, targetPosition);
                // Picks the phase at which the arc already matches the launch height:
                // sin(step)·D·m = heightOffset. For example, D=6, m=1.5 and height 4.5 give
                // asin(0.5) = π/6, and the root is moved 1 unit forward to match that phase.
                // Clamp01 limits launches above the peak to π/2.
                _projectileStep = Mathf.Asin(Mathf.Clamp01(Mathf.Abs(heightOffset / _initialDistanceToTarget / _heightModifier)));
                var offset = _direction * _projectileStep * _initialDistanceToTarget / Mathf.PI;
                // The root travels on the ground at height 0, and only the sprite carries the
                // height.
                transform.position = new Vector3(transform.position.x + offset.x, 0, transform.position.z + offset.z);
                _animatedSprite.transform.localPosition = new Vector3(0, heightOffset, 0);
                break;
            case ProjectileType.PlayerProjectile:
                // Player shots aim on the ground plane, so their direction has no vertical part.
                var truncatedTargetPosition = new Vector3(targetPosition.x, 0, targetPosition.z);
                _direction = Vector3.Normalize(truncatedTargetPosition - groundPosition);
                break;
            case ProjectileType.PrickerArrow:
            case ProjectileType.MonsterProjectile:
                _direction = Vector3.Normalize(targetPosition - transform.position);
                // Yaw is measured from +Z, so a direction of (1,0,0) gives 90°.
                var angle = Mathf.Atan2(_direction.x, _direction.z) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(0, angle, 0);
                break;
            case ProjectileType.DragonFireball:
                _direction = Vector3.Normalize(targetPosition - transform.position);
                break;
        }
    }

    private void DetectGroundHit()
    {
        // Straight shots that descend vanish once they drop below 0.1.
        if (transform.position.y < 0.1f)
        {
            DestroyProjectile();
        }
    }

    private void DetectAreaHit()
    {
        // Lands once the grenade is within _distanceToRegisterHit of its target.
        if (Vector3.SqrMagnitude(transform.position - _targetPosition) > _distanceToRegisterHit.Pow2())
        {
            return;
        }
        if (LevelManager.TryGetMonstersInRange(out var monstersInRange, transform.position, _range, _targetableMonsterStages))
        {
            // Every monster in range whose stage is allowed takes full damage, with no falloff by
            // distance.
            monstersInRange.ForEach(m => m.ReceiveDamage(_armorDamage, _fleshDamage, m.isFrozenMovement));
        }
        DestroyProjectile();
    }

    private void MoveProjectileStraight()
    {
        transform.Translate(_direction * _speed * Time.deltaTime, Space.World);
    }

    private void MoveProjectileParabolic()
    {
        transform.Translate(_direction * _speed * Time.deltaTime, Space.World);
        // Phase grows by π for every D units of ground travel, so it reaches π, where height is
        // zero, about when the root arrives. For example, D=10 at speed 5 arrives at 2 s, when the
        // phase is π.
        _projectileStep += Time.deltaTime * _speed / _initialDistanceToTarget * Mathf.PI;
        // Peak height is D·_heightModifier at phase π/2; for example, D=10 with modifier 1.5 peaks
        // at 15.
        var height = Mathf.Sin(_projectileStep) * _initialDistanceToTarget * _heightModifier;
        _animatedSprite.transform.localPosition = new Vector3(0, height, 0);
    }

    private void RotatePlayerProjectile()
    {
        _animatedSprite.transform.Rotate(Vector3.forward * Time.deltaTime * RotationSpeed);
    }

    private void DestroyProjectile(EntityBase hitEntity = null)
    {
        if (_hasAreaEffect)
        {
            // Uses the hit entity's ground position if there is one, otherwise the projectile's
            // own position after expiry or landing.
            DebuffManager.ActivateOrRenewEffect(_debuffsParameters, null, hitEntity ? hitEntity.groundPosition : groundPosition);
        }
        if (_hitParticlesPrefab)
        {
            var particles = Instantiate(_hitParticlesPrefab, transform.position, Quaternion.identity);
            Destroy(particles, HitParticlesLifeTime);
        }
        // Called on every destruction, hit or not, with the same impact position.
        DebuffManager.SpawnPoisonPuddle(_debuffsParameters, hitEntity ? hitEntity.groundPosition : groundPosition);
        Destroy(gameObject);
    }
}
