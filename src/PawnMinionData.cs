/*
 * Serializable snapshot of a minion: its player index, its minion index and its flat x and z
 * position. GetInitiatedMinionsData builds one snapshot per minion, in list order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PawnMinionData
{
    #region Symbols

    public int playerIndex;

    public int minionIndex;

    public float x;

    public float z;

    #endregion
    
    #region Constructors

    public PawnMinionData(PawnMinion minion)
    {
        playerIndex = minion.playerIndex;
        minionIndex = minion.minionIndex;
        x = minion.transform.position.x;
        // The y coordinate is not stored.
        z = minion.transform.position.z;
    }

    public static IEnumerable<PawnMinionData> GetInitiatedMinionsData(List<PawnMinion> minions)
    {
        List<PawnMinionData> minionsData = new List<PawnMinionData>();
        minions.ForEach(m => minionsData.Add(new PawnMinionData(m)));
        return minionsData;
    }
    #endregion
}
