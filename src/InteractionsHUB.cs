using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene singleton on the screen-space gameplay canvas. It gives each player at most one
/// InteractionsHUBContainer, spawned from the container prefab under this object, and answers
/// which option a player's input picks in it. The static methods go through the instance, so they
/// need a HUB that has run Awake.
/// </summary>
public class InteractionsHUB : MonoBehaviour
{
    [SerializeField] private GameObject _containerPrefab;

    private static InteractionsHUB _instance;

    private Dictionary<int, InteractionsHUBContainer> _containers = new Dictionary<int, InteractionsHUBContainer>();

    private void Awake() => _instance = this;

    /// <summary>
    /// Shows the entity's options to the player. A container already showing this entity is kept
    /// unless forceOverChange is set; otherwise the player's container is replaced. While the
    /// player walks to or works on the entity (it is the player's interactedEntity), only the
    /// cancel option is offered.
    /// </summary>
    public static void ShowInteractions(PawnPlayer player, EntityBase entity, bool forceOverChange = false)
    {
        if (_instance._containers.TryGetValue(player.playerIndex, out var shownContainer)
            && shownContainer.entity == entity && !forceOverChange)
        {
            return;
        }

        HideInteractions(player.playerIndex);

        var container = Instantiate(_instance._containerPrefab, _instance.transform).GetComponent<InteractionsHUBContainer>();
        // Registered before the options are added, because SetStandardInteractions hides the
        // container again through HideInteractions when no option applies.
        _instance._containers[player.playerIndex] = container;
        container.Initialize(player, entity);

        if (player.interactedEntity == entity)
        {
            container.SetPlayerCancelInteraction();
        }
        else
        {
            container.SetStandardInteractions();
        }
    }

    public static void HideInteractions(int playerIndex)
    {
        if (!_instance._containers.TryGetValue(playerIndex, out var container))
        {
            return;
        }

        _instance._containers.Remove(playerIndex);
        container.DestroyContainer();
    }

    /// <summary>
    /// Two options can share an input (the player base lists LeaveTutorial and InvokeWave on
    /// CancelAction), so the first enabled option on that input is picked. Returns false when the
    /// player has no container or no enabled option on that input.
    /// </summary>
    public static bool TryGetInteractOptionType(int playerIndex, InteractionType interactionType, out InteractOptionType interactOptionType)
    {
        interactOptionType = InteractOptionType.Unspecified;

        if (!_instance._containers.TryGetValue(playerIndex, out var container))
        {
            return false;
        }

        var interactOption = container.interactOptions.Find(i => i.interactionType == interactionType && i.isOptionActive);

        if (!interactOption)
        {
            return false;
        }

        interactOptionType = interactOption.interactOptionType;
        return true;
    }

    /// <summary>
    /// Starts the hold fill on the player's option of this type. The option must be in the
    /// player's container; a player without a container is ignored.
    /// </summary>
    public static void StartCountHoldTime(int playerIndex, InteractOptionType interactOptionType)
    {
        if (_instance._containers.TryGetValue(playerIndex, out var container))
        {
            container.RunHoldTimeCoroutine(interactOptionType);
        }
    }
}
