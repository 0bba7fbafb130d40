/// <summary>
/// One lobby player's chosen player and minion skin slots. -1 means unset, and areSet needs both to
/// be chosen.
/// </summary>
public class SkinsData
{
    public int playerIndex;
    public int playerSkinIndex;
    public int minionSkinIndex;

    public bool areSet => playerSkinIndex != -1 && minionSkinIndex != -1;

    public SkinsData(int playerIndex)
    {
        this.playerIndex = playerIndex;
        playerSkinIndex = -1;
        minionSkinIndex = -1;
    }
}
