/*
 * Waits _timeToLoad seconds of scaled game time after start, then loads the main menu scene.
 */
using System.Collections;
using UnityEngine;

public class Splash : MonoBehaviour
{
    [SerializeField] private float _timeToLoad = 2f;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(_timeToLoad);
        LoadingManager.Load(SceneName.MainMenu, true);
    }
}
