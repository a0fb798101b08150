using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Survival rules on the map: killed creatures drop their loot and sheared sheep their wool as
/// items on the ground, and the player's death is announced.
/// </summary>
public class SurvivalController : MonoBehaviour
{
    public event Action PlayerDie;

    /// <summary>
    /// Puts an item stack on the ground at the position; thrown, it pops up in a random direction
    /// and cannot be picked up for half a second.
    /// </summary>
    public DroppableItem AddDroppableItem(ItemStack itemStack, Vector3 position, bool isThrown)
    {
        Chunk chunk = Entity.Map.GetChunk(Chunk.ToChunkPosition(Vector3i.Unity2MapPosition(position)));
        var item = (DroppableItem)EntityList.Instance.Instantiate("Item", position, chunk);
        if (item != null)
        {
            item.Initialize(itemStack, isThrown, TimeController.Instance != null ? TimeController.Instance.Ticks : 0);
        }
        return item;
    }

    private void OnEnable()
    {
        Mob.Killed += OnMobKilled;
        Mob.Harvested += OnMobHarvested;
    }

    private void OnDisable()
    {
        Mob.Killed -= OnMobKilled;
        Mob.Harvested -= OnMobHarvested;
    }

    private void Start()
    {
        if (Player.Instance != null)
        {
            Player.Instance.DieAction += OnPlayerDie;
        }
    }

    private void OnDestroy()
    {
        if (Player.Instance != null)
        {
            Player.Instance.DieAction -= OnPlayerDie;
        }
    }

    private void OnPlayerDie()
    {
        if (PlayerDie != null)
        {
            PlayerDie();
        }
    }

    private void OnMobKilled(Mob mob)
    {
        Drop(mob.GetLoot(), mob.Position);
    }

    private void OnMobHarvested(Mob mob)
    {
        Drop(mob.GetResources(), mob.Position);
    }

    private void Drop(List<ItemStack> stacks, Vector3 position)
    {
        if (stacks == null)
        {
            return;
        }
        foreach (ItemStack stack in stacks)
        {
            if (stack != null && stack.StackSize > 0)
            {
                AddDroppableItem(stack, position + new Vector3(0f, 0.5f, 0f), true);
            }
        }
    }
}
