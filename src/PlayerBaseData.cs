/*
 * Serializable snapshot of the base for saving: the constructor copies health, progress counters
 * and ground-plane position from a live base, and LoadPlayerBaseState applies them back.
 */
using UnityEngine;

[System.Serializable]
public class PlayerBaseData
{
    public int health;

    public int waypointIndex;

    public int killedMonstersCount;

    public int monsterCountListIndex;

    public float x;

    public float z;

    public PlayerBaseData() { }

    public PlayerBaseData(PlayerBase playerBase)
    {
        health = playerBase.health;
        waypointIndex = playerBase.waypointIndex;
        killedMonstersCount = playerBase.killedMonstersAtStage;
        monsterCountListIndex = playerBase.monsterCountListIndex;
        x = playerBase.transform.position.x;
        z = playerBase.transform.position.z;
    }
}
