/// <summary>
/// Pairs a skin index with an enabled flag. GetInitializedSkinIndexes returns one enabled entry for
/// each skin, with index i at position i.
/// </summary>
public struct SkinIndex
{
    public int index;
    public bool enabled;

    public SkinIndex(int index)
    {
        this.index = index;
        enabled = true;
    }

    public static SkinIndex[] GetInitializedSkinIndexes()
    {
        SkinIndex[] indexes = new SkinIndex[GameData.SkinCount];
        
        for (int i = 0; i < indexes.Length; i++)
            indexes[i] = new SkinIndex(i);

        return indexes;
    }
}
