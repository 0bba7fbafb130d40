/*
 * Periodically shows a translated comic bubble over a random minion that is near its owning
 * player. A lazily created singleton loads its settings from a Resources asset. RefreshPopupStyle
 * picks the package that matches the combat and boss flags and the active scene. The Start loop
 * then draws keys from a pool without repeats, refilling it once it empties. Nothing shows until
 * RefreshPopupStyle has succeeded, because the loop waits on the flag it sets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ComicPopups : MonoBehaviour
{
    private static ComicPopups _instance;
    /// <summary>
    /// The getter sets _data right after AddComponent, and Start runs on a later frame, so the loop
    /// always sees the loaded data.
    /// </summary>
    private static ComicPopups instance
    {
        get
        {
            if (!_instance)
            {
                _instance = new GameObject("ComicPopups").AddComponent<ComicPopups>();
                _instance._data = Resources.Load<ComicPopupsData>("ComicPopupsData");
            }

            return _instance;
        }
    }

    private bool _initialized;
    private List<string> _translationKeysPool = new List<string>();

    private PawnPlayer _player;
    private PawnMinion _minion;
    private ComicPopupsData _data;
    private string[] _translationKeys;

    private const float DistanceFromPlayer = 3;

    private IEnumerator Start()
    {
        while (true)
        {
            // One attempt per random interval; nothing is shown until RefreshPopupStyle has found
            // a package, nor while no minion exists.
            yield return new WaitForSeconds(Random.Range(_data.MinTimeBetween, _data.MaxTimeBetween));
            if (_initialized && PawnMinion.all.Count > 0)
            {
                if (_translationKeysPool.Count == 0)
                {
                    // Once every key has been shown, the pool is rebuilt from the full package
                    // list.
                    _translationKeysPool = _translationKeys.ToList();
                }

                int index = Random.Range(0, _translationKeysPool.Count);
                string key = _translationKeysPool[index];

                _minion = PawnMinion.all[Random.Range(0, PawnMinion.all.Count)];

                if (PawnPlayer.TryGetPlayer(_minion.playerIndex, out _player))
                {
                    // Comparing squared distance against 3 squared (9) avoids a square root; a
                    // minion farther away is skipped, and its key stays in the pool until the next
                    // interval.
                    if (Vector3.SqrMagnitude(_player.transform.position - _minion.transform.position) > DistanceFromPlayer.Pow2())
                    {
                        continue;
                    }

                    GameObject comicInstance = Instantiate(_data.PopupPrefab);

                    comicInstance.GetComponent<ComicPopupBubble>().Initialize(key, _data.BubbleHangTime, _minion.transform);
                    // The key is removed only after its bubble is shown, so each key appears once
                    // per pool cycle.
                    _translationKeysPool.RemoveAt(index);
                }
            }
        }
    }

    public static void RefreshPopupStyle(bool combat, bool boss)
    {
        // Outside the full game, this method never creates the instance.
        if (!GameManager.isFull)
        {
            return;
        }

        ComicPopupPackage package = instance.FindComicPopup(combat, boss);

        if (package == null)
        {
            Debug.LogWarning("Comic Popup not found!");
            // A failed match stops popups until a later call finds a package.
            instance._initialized = false;
            return;
        }
        
        instance._initialized = true;
        instance._translationKeys = package.translationKeys;
        instance._translationKeysPool = instance._translationKeys.ToList();
    }

    /// <summary>
    /// Returns the first package, in data order, whose flags match and whose scene list contains
    /// the active scene name, or null if there is none.
    /// </summary>
    private ComicPopupPackage FindComicPopup(bool combat, bool boss)
    {
        string currentScene = SceneManager.GetActiveScene().name;
        foreach (ComicPopupPackage package in _data.Popups)
        {
            if (package.combat == combat && package.boss == boss)
            {
                foreach (string sceneName in package.sceneNames)
                {
                    if (currentScene == sceneName)
                    {
                        return package;
                    }
                }
            }
        }

        return null;
    }
}
