/*
 * Reads base URLs and a machine list from the RemoteData JSON text asset in Resources.
 */
using UnityEngine;

public class RemoteData
{
    public string baseDevURL;
    public string baseProductionURL;
    public string[] devPCs;

    public static RemoteData Load()
    {
        return JsonUtility.FromJson<RemoteData>(Resources.Load<TextAsset>(nameof(RemoteData)).text);
    }
}
