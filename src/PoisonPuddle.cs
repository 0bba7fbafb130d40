/*
 * A ground hazard that starts working once Initialize supplies its debuff parameters. Every 0.1 s
 * it finds the closest Melee, Ranged or Berserker monster within range and applies or renews the
 * debuff on it. Update counts the lifetime down and then fires the End animator trigger once.
 * DestroyPoisonPuddle stops the poisoning coroutine and removes the object.
 */
using System.Collections;
using UnityEngine;

public class PoisonPuddle : CustomMonoBehaviour
{
    private float _currentLifeTime;

    /// <summary>
    /// Latches so that the End trigger fires only a single time.
    /// </summary>
    private bool _isDestroyed;

    private Animator _animator;

    private DebuffParameters _debuffParameters;

    private Coroutine _poisonCoroutine;

    private static readonly MonsterStageType[] targetableMonsterStages =
    {
        MonsterStageType.Melee,
        MonsterStageType.Ranged,
        MonsterStageType.Berserker,
    };

    private const string AnimatorEnd = "End";

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    private void Update()
    {
        if (_isDestroyed)
        {
            return;
        }
        if (_currentLifeTime > 0)
        {
            _currentLifeTime -= Time.deltaTime;
        }
        else
        {
            _isDestroyed = true;
            _animator.SetTrigger(AnimatorEnd);
        }
    }

    public void Initialize(DebuffParameters debuffParameters)
    {
        _debuffParameters = debuffParameters;
        _currentLifeTime = debuffParameters.poisionPuddleLifeTime;
        _poisonCoroutine = StartCoroutine(PoisonEntity());
    }

    private IEnumerator PoisonEntity()
    {
        // At most one monster, the closest, is affected per tick, and the loop runs until the
        // coroutine is stopped or the object is destroyed.
        while (true)
        {
            if (LevelManager.TryGetClosestMonster(out var monster, _debuffParameters.poisionPuddleRange, groundPosition, targetableMonsterStages))
            {
                DebuffManager.ActivateOrRenewEffect(_debuffParameters, monster, default);
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    private void DestroyPoisonPuddle()
    {
        this.KillCoroutine(ref _poisonCoroutine);
        Destroy(gameObject);
    }
}
