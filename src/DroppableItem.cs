using System;
using UnityEngine;

/// <summary>
/// An item stack lying on the ground. The player picks it up by walking into it; after five
/// minutes of game time it vanishes.
/// </summary>
public class DroppableItem : Entity
{
    private const long LifeTicks = 6000;
    private const float Size = 0.25f;

    private int _pickupDelay;
    private int _health = 5;

    public DroppableItem()
    {
        SetSize(Size, Size);
    }

    /// <summary>
    /// Raised while the player touches the item; the handler takes it into the inventory.
    /// </summary>
    public static event Action<DroppableItem> ItemPickedUp;

    public override string Id
    {
        get { return "Item"; }
    }

    public ItemStack ItemStack { get; private set; }

    /// <summary>
    /// Game tick the item was dropped at.
    /// </summary>
    public long CreateTime { get; private set; }

    public void Initialize(ItemStack itemStack, bool isThrown, long createTime)
    {
        ItemStack = itemStack;
        CreateTime = createTime;
        if (isThrown)
        {
            Motion = new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), 0.2f, UnityEngine.Random.Range(-0.1f, 0.1f));
            _pickupDelay = 10;
        }
        var model = Model as GeneratedModel;
        Renderer renderer = model != null ? model.GetComponentInChildren<Renderer>() : null;
        if (renderer != null)
        {
            model.SetMesh(CreateCube(Size), renderer.sharedMaterials);
        }
    }

    /// <summary>
    /// Fire or blows destroy it after 5 damage.
    /// </summary>
    public override void DamageEntity(int damage, Entity source = null)
    {
        _health -= damage;
        if (_health <= 0)
        {
            Dispose();
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (TimeController.Instance != null && TimeController.Instance.Ticks - CreateTime > LifeTicks)
        {
            Dispose();
            return;
        }
        if (_pickupDelay > 0)
        {
            _pickupDelay--;
            return;
        }
        Player player = Player.Instance;
        if (ItemStack != null && player != null && !player.IsDead && ItemPickedUp != null &&
            player.BoundingBox.Expand(1f, 0.5f, 1f).IntersectWith(BoundingBox))
        {
            ItemPickedUp(this);
        }
    }

    /// <summary>
    /// A white cube of the given size centred above the item's position.
    /// </summary>
    private static Mesh CreateCube(float size)
    {
        var vertices = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            vertices[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1), ((i >> 2) & 1) - 0.5f) * size;
        }
        var colors = new Color32[8];
        for (int i = 0; i < 8; i++)
        {
            colors[i] = new Color32(255, 255, 255, 255);
        }
        return new Mesh
        {
            vertices = vertices,
            triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 },
            colors32 = colors
        };
    }
}
