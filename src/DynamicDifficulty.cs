/*
 * Scales enemy and tower damage by the sum of fieldValue over all towers, recomputed once a
 * second. The first read of either factor creates a hidden singleton and starts its loop.
 * StartCoroutine runs the first step at once, so that first read already sees computed factors.
 * Both factors stay at 1 until then.
 */
using UnityEngine;
using System.Linq;
using System.Collections;

public class DynamicDifficulty : MonoBehaviour
{
    public static float EnemyDamageFactor => Instance._currentEnemyDamageFactor;
    public static float TowerDamageFactor => Instance._currentTowerDamageFactor;

    private static DynamicDifficulty Instance
    {
        get
        {
            if (_instance != null) return _instance;

            var instance = new GameObject("DynamicDifficulty").AddComponent<DynamicDifficulty>();
            instance.StartCoroutine(instance.DynamicLoop());
            _instance = instance;
            return instance;
        }
    }
    private static DynamicDifficulty _instance;

    [SerializeField, TextArea]
    private string _debugInfo;

    private readonly Range FieldValueRange = new Range(10f, 80f);
    /// <summary>
    /// The enemy range is written high to low, the reverse of the tower range, so the two factors
    /// move in opposite directions as the tower total changes.
    /// </summary>
    private readonly Range DynamicEnemyDamageRange = new Range(1.20f, 0.40f);
    private readonly Range DynamicTowerDamageRange = new Range(0.8f, 1.2f);
    private float _currentEnemyDamageFactor = 1f;
    private float _currentTowerDamageFactor = 1f;

    private IEnumerator DynamicLoop()
    {
        while (true)
        {
            CalculateFactor();
            yield return new WaitForSeconds(1f);
        }
    }
 
    private void CalculateFactor()
    {
        float playerAlignment = Tower.all.Sum(x => x.fieldValue);

        _currentEnemyDamageFactor = playerAlignment.Remap(FieldValueRange, DynamicEnemyDamageRange);
        _currentTowerDamageFactor = playerAlignment.Remap(FieldValueRange, DynamicTowerDamageRange);

        // Exposed as a text area in the inspector so the live factors can be watched.
        _debugInfo = $"Enemy damage factor: {_currentEnemyDamageFactor}. Tower damage factor: {_currentTowerDamageFactor}";
    }
}
