/*
 * On start, gives the SpriteRenderer a sprite picked at random from the list; an empty list leaves
 * it unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteRandomiser : MonoBehaviour
{
    [SerializeField] private Sprite[] _sprites;

    private void Start()
    {
        if (_sprites.Length == 0) return;

        GetComponent<SpriteRenderer>().sprite = _sprites[Random.Range(0, _sprites.Length)];
    }
}
