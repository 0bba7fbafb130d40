/*
 * Serializable settings for one popup group, plus its ordered pages, each of which can be skipped
 * in multiplayer.
 */
using UnityEngine;

[System.Serializable]
public class PopupGroup
{
    public string popupName;
    public PopupGroupType groupType;
    public bool persistent;
    public bool interactive;
    public float showDelay;
    public PopupPrefab[] popups;
}

[System.Serializable]
public class PopupPrefab
{
    public bool skipInMultiplayer;
    public GameObject prefab;
}
