/*
 * Deactivates its object at Start unless the configured platform is the current one.
 */
using UnityEngine;

public class DynamicPlatformElement : MonoBehaviour
{
    [SerializeField] private Platform platform;

    private void Start()
    {
        if (Achievements.CurrentPlatform != platform)
        {
            gameObject.SetActive(false);
        }
    }
}
