using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The registry of entity prefabs by id, and the soul effect prefab. It lives in the game scene.
/// </summary>
public class EntityList : MonoBehaviour
{
    public Entity[] Prefabs;

    public SoulFx SoulFx;

    public static EntityList Instance { get; private set; }

    public IEnumerable<Entity> AllEntities
    {
        get { return Prefabs; }
    }

    /// <summary>
    /// A copy of the prefab at the position, turned to a random side.
    /// </summary>
    public static T Instantiate<T>(T prefab, Vector3 position) where T : Entity
    {
        return (T)Object.Instantiate(prefab, position, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
    }

    /// <summary>
    /// A new entity of the id at the position, in the chunk's entity list; null for an unknown id.
    /// </summary>
    public Entity Instantiate(string id, Vector3 position, Chunk chunk)
    {
        Entity prefab = GetPrefabById(id);
        if (prefab == null)
        {
            Logger.LogError("Unknown entity id: " + id);
            return null;
        }
        Entity entity = Instantiate(prefab, position);
        entity.SetPosition(chunk, position);
        return entity;
    }

    public Mob GetMobPrefabById(string id)
    {
        return GetPrefabById(id) as Mob;
    }

    private Entity GetPrefabById(string id)
    {
        foreach (Entity prefab in Prefabs)
        {
            if (prefab != null && prefab.Id == id)
            {
                return prefab;
            }
        }
        return null;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
