/*
 * Controls one spawned effect. When it starts, it snaps to the ground, sets a timer to destroy
 * itself if a lifetime is given, and acts by its type: Generic plays sounds and may shake the
 * camera, Line plays sounds and cycles the line's texture, and FromAnimation does nothing. For
 * Line effects, each frame moves the contact-point objects onto the line's vertices. The public
 * methods replay the effect later.
 */
using System.Collections;
using UnityEngine;

public class VisualEffectController : CustomMonoBehaviour
{
    [SerializeField] private VisualEffectType _type;
    [SerializeField] private float _destroyAfter;
    [SerializeField] private AudioClip[] _effectClips;
    [SerializeField] private AudioClip _persistentAudioClip;
    [SerializeField] private bool _useCameraShake;
    [SerializeField, Range(0f, 1f)] private float _cameraShake;
    [SerializeField] private LineRenderer _lineRenderer;
    [SerializeField] private Texture2D[] _lineRendererSprites;
    [SerializeField] private GameObject[] _lineContactPoints;
    [SerializeField] private ParticleSystem _particles;
    private int _lineSpriteIndex;
    private const int LineFPS = 12;

    private void Start()
    {
        transform.position = groundPosition;
        // A lifetime of zero means the effect is never destroyed on a timer.
        if (!Mathf.Approximately(_destroyAfter, 0f)) Destroy(gameObject, _destroyAfter);

        switch (_type)
        {
            case VisualEffectType.Generic:
                AudioManager.PlayAudioClip(_effectClips, false, 1f, groundPosition);
                if (_useCameraShake) StrategyCamera.ShakeCamera(_cameraShake, groundPosition);
                break;
            case VisualEffectType.Line:
                AudioManager.PlayAudioClip(_effectClips, false, 1f, groundPosition);
                // At least two textures are needed, because each step must pick a texture
                // different from the last.
                if (_lineRenderer && _lineRendererSprites.Length > 1) StartCoroutine(AnimateLine());
                break;
            case VisualEffectType.FromAnimation:
                break;
        }
    }

    private void Update()
    {
        switch (_type)
        {
            case VisualEffectType.Generic:
            case VisualEffectType.FromAnimation:
                break;
            case VisualEffectType.Line:
                var lineVertexPoints = _lineRenderer.positionCount;
                if (lineVertexPoints > 1)
                {
                    // Points beyond the line's vertex count are hidden. With 3 vertices and 5
                    // contact points, points 0 to 2 sit on the vertices and points 3 and 4 are
                    // turned off. With 8 vertices, only the 5 points are used.
                    if (lineVertexPoints > _lineContactPoints.Length) lineVertexPoints = _lineContactPoints.Length;
                    for (var i = 0; i < _lineContactPoints.Length; i++)
                    {
                        if (i > lineVertexPoints - 1)
                        {
                            _lineContactPoints[i].SetActive(false);
                            continue;
                        }
                        _lineContactPoints[i].SetActive(true);
                        _lineContactPoints[i].transform.position = _lineRenderer.GetPosition(i);
                    }
                }
                break;
        }
    }

    private IEnumerator AnimateLine()
    {
        while (true)
        {
            // At 12 frames per second the texture changes about every 0.083 s.
            yield return new WaitForSeconds(1f / LineFPS);
            if (_lineRenderer.positionCount < 1) continue;
            var randomIndex = Random.Range(0, _lineRendererSprites.Length);
            // A repeat moves to the next index and wraps past the end. With 3 textures and the
            // last index 1, a roll of 1 becomes 2. With the last index 2, a roll of 2 becomes 3
            // and wraps to 0.
            if (randomIndex.Equals(_lineSpriteIndex)) randomIndex++;
            if (randomIndex.Equals(_lineRendererSprites.Length)) randomIndex = 0;
            _lineSpriteIndex = randomIndex;
            _lineRenderer.material.mainTexture = _lineRendererSprites[randomIndex];
        }
    }

    public void ActivateEffect()
    {
        if (_particles) _particles.Play();
        AudioManager.PlayAudioClip(_effectClips, false, 1f, groundPosition);
        if (_useCameraShake) StrategyCamera.ShakeCamera(_cameraShake, groundPosition);
    }

    public void ActivateEffectSpecifficAudio(int index)
    {
        // index must be within _effectClips. Only that one clip plays, and no particles are
        // started.
        AudioManager.PlayAudioClip(_effectClips[index], false, 1f, groundPosition);
        if (_useCameraShake) StrategyCamera.ShakeCamera(_cameraShake, groundPosition);
    }
}
