/*
 * Asset holding comic popup settings: the bubble prefab, the key packages selected by scene and by
 * combat and boss state, the bounds of the random delay in seconds between attempts, and how long
 * each bubble stays up.
 */
using UnityEngine;

[CreateAssetMenu]
public class ComicPopupsData : ScriptableObject
{
    public GameObject PopupPrefab => _popupPrefab;
    public ComicPopupPackage[] Popups => _popups;
    public float MinTimeBetween => _minTimeBetween;
    public float MaxTimeBetween => _maxTimeBetween;
    public float BubbleHangTime => _bubbleHangTime;

    [SerializeField] private GameObject _popupPrefab;
    [SerializeField] private ComicPopupPackage[] _popups;
    /// <summary>
    /// By default there is one attempt every 10 to 30 seconds, and each bubble lasts 3 seconds.
    /// </summary>
    [SerializeField] private float _minTimeBetween = 10;
    [SerializeField] private float _maxTimeBetween = 30;
    [SerializeField] private float _bubbleHangTime = 3;
}

[System.Serializable]
public class ComicPopupPackage
{
    public string[] sceneNames => _sceneNames;

    [SerializeField] private string _name;
    [SerializeField] private string[] _sceneNames;
    public bool combat;
    public bool boss;
    public string[] translationKeys;
}
