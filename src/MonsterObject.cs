/*
 * An asset holding a single monster prefab reference, created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MonsterObject", menuName = "BrineTia/Monster Object")]
public class MonsterObject : ScriptableObject
{
    public GameObject monsterPrefab;
}
