/*
 * Keeps sprite-based world objects facing the camera and depth-sorted by world z. Each enabled
 * instance is listed in the static `all`. UpdateWorldElement re-rotates an element while camera
 * zoom updates are active and re-sorts dynamic elements. Start does one rotation and sort.
 * IsAnyRenderVisible toggles an element's renderers against one or two sets of frustum planes and
 * reports whether any stayed visible.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class WorldElement : MonoBehaviour
{
    #region Events, Enums, Structs

    public enum UpwardDirection
    {
        Up,
        Forward,
        Right,
        Down,
        Back,
        Left
    }

    #endregion

    #region Static Properties

    /// <summary>
    /// Holds only enabled instances: each is added in OnEnable and removed in OnDisable.
    /// </summary>
    public static List<WorldElement> all { get; private set; } = new List<WorldElement>();

    #endregion

    #region Properties

    public bool updateRotation { get; private set; }
    /// <summary>
    /// Only one of the two arrays is filled, chosen by hasMultipleSprites in Awake. Changing the
    /// flag later does not refill them.
    /// </summary>
    public SpriteRenderer[] activeRenderers => hasMultipleSprites ? _multipleRenderers : _holderRenderers;

    #endregion

    #region Variables

    public UpwardDirection upwardDirection;
    public bool skipRotation;
    public bool dynamicElement;
    public bool hasMultipleSprites;
    public Transform spriteHolder;

    private SortingGroup _sortingGroup;
    private BoxCollider _interactionCollider;
    private Canvas[] _entityCanvases;
    private SpriteRenderer[] _holderRenderers;
    private SpriteRenderer[] _multipleRenderers;
    private ParticleSystemRenderer[] _particleRenderers;

    /// <summary>
    /// Example: z = 2.34 gives RoundToInt(-23.4) = -23. A larger z gives a lower order, so that
    /// object draws behind.
    /// </summary>
    private const float SortingOffset = -10f;

    #endregion

    private void Awake()
    {
        var entityUI = GetComponentInChildren<EntityUI>();
        _sortingGroup = GetComponentInChildren<SortingGroup>();
        _particleRenderers = GetComponentsInChildren<ParticleSystemRenderer>();
        // Without EntityUI, or with a renderer kind not chosen, empty arrays stand in so the loops
        // below can run without null checks.
        _entityCanvases = entityUI ? entityUI.GetComponentsInChildren<Canvas>() : new Canvas[0];
        _holderRenderers = !hasMultipleSprites ? GetComponentsInChildren<SpriteRenderer>() : new SpriteRenderer[0];
        _multipleRenderers = hasMultipleSprites ? GetComponentsInChildren<SpriteRenderer>() : new SpriteRenderer[0];
        SetInteractionCollider();
    }

    private void OnEnable()
    {
        all.Add(this);
        // Zoom changes toggle whether UpdateWorldElement rotates this element; the handler is
        // removed in OnDisable.
        StrategyCamera.onZoomUpdateChanged += SetRotationUpdateActive;
    }

    private void OnDisable()
    {
        all.Remove(this);
        StrategyCamera.onZoomUpdateChanged -= SetRotationUpdateActive;
    }

    private void Start()
    {
        // One rotation and sort at start, so even non-dynamic elements face the camera and get an
        // order.
        RotateToCamera();
        UpdateSortingOrder();
    }

    public void UpdateSortingOrder()
    {
        // Multiple sprites are each sorted by their own z; otherwise the SortingGroup uses the
        // element's z. A single sprite without a SortingGroup keeps its order.
        if (hasMultipleSprites) SetMultipleSortingLayer();
        else if (_sortingGroup) SetSortingLayer();
        SetEntityCanvasesSortingLayer();
        SetParticlesSortingLayer();
    }

    private void SetRotationUpdateActive(bool active) => updateRotation = active;

    private void SetInteractionCollider()
    {
        var interactableLayer = Extensions.GetInteractableMask();

        // The first child BoxCollider on an interactable layer becomes the interaction collider;
        // any others are ignored.
        foreach (var boxCollider in GetComponentsInChildren<BoxCollider>())
        {
            if (((LayerMask)interactableLayer).Contains(boxCollider.gameObject.layer))
            {
                _interactionCollider = boxCollider;
                return;
            }
        }
    }

    public void RotateToCamera()
    {
        // skipRotation blocks every rotation here, including the canvases and the collider.
        if (skipRotation) return;
        
        SetEntityCanvasesRotation();
        
        if (_interactionCollider)
            _interactionCollider.transform.rotation = GetRotation();

        // With multiple sprites each renderer is rotated on its own, and spriteHolder and the root
        // are left as they are.
        if (hasMultipleSprites)
        {
            SetMultipleSpritesRotation();
            return;
        }

        if (spriteHolder)
            spriteHolder.transform.rotation = GetRotation();
        else
            transform.rotation = GetRotation();
    }

    private void SetSortingLayer() => _sortingGroup.sortingOrder = Mathf.RoundToInt(transform.position.z * SortingOffset);

    private void SetEntityCanvasesSortingLayer()
    {
        foreach (var entityCanvas in _entityCanvases)
        {
            if (!entityCanvas) continue;
            entityCanvas.sortingOrder = Mathf.RoundToInt(transform.position.z * SortingOffset);
        }
    }

    private void SetMultipleSortingLayer()
    {
        foreach (var spriteRenderer in _multipleRenderers)
        {
            spriteRenderer.sortingOrder = Mathf.RoundToInt(spriteRenderer.transform.position.z * SortingOffset);
        }
    }
    
    private void SetParticlesSortingLayer()
    {
        foreach (var particleRenderer in _particleRenderers)
        {
            particleRenderer.sortingOrder = Mathf.RoundToInt(transform.position.z * SortingOffset);
        }
    }

    private void SetEntityCanvasesRotation()
    {
        foreach (var entityCanvas in _entityCanvases)
        {
            if (!entityCanvas) continue;
            entityCanvas.transform.rotation = GetRotation();
        }
    }

    private void SetMultipleSpritesRotation()
    {
        foreach (var spriteRenderer in _multipleRenderers)
        {
            spriteRenderer.transform.rotation = GetRotation();
        }
    }

    
    /// <summary>
    /// Looking along the camera's forward axis keeps sprites parallel to the view plane; the upward
    /// vector sets their roll.
    /// </summary>
    private Quaternion GetRotation() => Quaternion.LookRotation(LevelManager.mainCamera.transform.forward, GetUpwardsVector());

    private Vector3 GetUpwardsVector() => upwardDirection switch
    {
        UpwardDirection.Up => Vector3.up,
        UpwardDirection.Forward => Vector3.forward,
        UpwardDirection.Right => Vector3.right,
        UpwardDirection.Down => Vector3.down,
        UpwardDirection.Back => Vector3.back,
        UpwardDirection.Left => Vector3.left,
        _ => Vector3.zero
    };

    public static bool IsAnyRenderVisible(WorldElement worldElement, Plane[] planes0, Plane[] planes1 = null)
    {
        var isAnyVisible = false;

        // Both calls also switch renderers on or off as a side effect.
        SwitchRenderersInGroup(worldElement.activeRenderers, ref isAnyVisible, planes0, planes1);
        SwitchRenderersInGroup(worldElement._particleRenderers, ref isAnyVisible, planes0, planes1);

        return isAnyVisible;
    }

    /// <summary>
    /// A renderer stays enabled if its bounds touch either plane set. isAnyVisible is only ever set
    /// to true, so the caller must start it at false.
    /// </summary>
    private static void SwitchRenderersInGroup(IEnumerable<Renderer> renderers, ref bool isAnyVisible, Plane[] planes0, Plane[] planes1 = null)
    {
        foreach (var renderer in renderers)
        {
            var isVisible1 = false;
            var isVisible0 = GeometryUtility.TestPlanesAABB(planes0, renderer.bounds);
            if (planes1 != null)
                isVisible1 = GeometryUtility.TestPlanesAABB(planes1, renderer.bounds);
            if (isVisible0 || isVisible1) isAnyVisible = true;
            renderer.enabled = isVisible0 || isVisible1;
        }
    }

    public static void UpdateWorldElement(WorldElement worldElement)
    {
        // Rotation follows the zoom flag, and sorting runs only for elements marked dynamic.
        if (worldElement.updateRotation) worldElement.RotateToCamera();
        if (worldElement.dynamicElement) worldElement.UpdateSortingOrder();
    }
}
