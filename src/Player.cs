using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's entity: the one the creatures see, follow and attack. It carries the inventory and
/// the potion effects; the yaw turns the body and the pitch turns the head.
/// </summary>
public class Player : LivingEntity, IThreadSafeEntity
{
    private readonly object _lookLock = new object();
    private readonly Dictionary<byte, PotionEffect> _activePotions = new Dictionary<byte, PotionEffect>();
    private Quaternion _safeLook = Quaternion.identity;
    private Vector3 _lastPosition;
    private float _lastYaw;
    private int _armorDamageRemainder;

    public Player()
    {
        SetSize(0.6f, 1.8f);
        Inventory = new InventoryPlayer();
    }

    public static Player Instance { get; private set; }

    public event Action DieAction;

    public event Action NotifyPlayerDamaged;

    public event Action<Potion> NotifyAddPotionEffect;

    public event Action NotifyRemovePotionEffect;

    public InventoryPlayer Inventory { get; private set; }

    public Dictionary<byte, PotionEffect> ActivePotions
    {
        get { return _activePotions; }
    }

    public override string Id
    {
        get { return "Player"; }
    }

    public override bool CanBeSaved
    {
        get { return false; }
    }

    /// <summary>
    /// The loaded chunk the player stands in, also while the player does not update.
    /// </summary>
    public new Chunk Chunk
    {
        get { return Map != null ? Map.GetChunk(Chunk.ToChunkPosition(Position3i)) : null; }
    }

    public override float EyeHeight
    {
        get { return 1.62f; }
    }

    /// <summary>
    /// Where the player looks: the body's yaw and the head's pitch.
    /// </summary>
    public new Quaternion Rotation
    {
        get { return Quaternion.Euler(Head != null ? Head.localEulerAngles.x : 0f, Transform.eulerAngles.y, 0f); }
        set
        {
            Vector3 euler = value.eulerAngles;
            base.Rotation = new Vector3(0f, euler.y, 0f);
            if (Head != null)
            {
                Head.localRotation = Quaternion.Euler(euler.x, 0f, 0f);
            }
            UpdateSafeLook();
        }
    }

    Quaternion IThreadSafeEntity.SafeRotation
    {
        get { lock (_lookLock) return _safeLook; }
    }

    /// <summary>
    /// Puts the loaded stacks into the inventory; null arrays leave it empty.
    /// </summary>
    public void InitInventory(ItemStack[] main, ItemStack[] armor, ItemStack[] hotBar)
    {
        Inventory.Init(main, armor, hotBar);
    }

    /// <summary>
    /// Movement input: forward and sideways (positive to the left), each -1..1.
    /// </summary>
    public void SetStrafingAndForward(float forward, float strafe)
    {
        MoveForward = forward;
        MoveStrafing = strafe;
    }

    /// <summary>
    /// The position and yaw, and whether either changed since the last call.
    /// </summary>
    public bool GetCurrentPositionAndRotation(out Vector3 position, out float rotation)
    {
        position = Position;
        rotation = Transform.eulerAngles.y;
        bool changed = position != _lastPosition || !Mathf.Approximately(rotation, _lastYaw);
        _lastPosition = position;
        _lastYaw = rotation;
        return changed;
    }

    /// <summary>
    /// Hits the entity with the current item: its damage against entities, or 1 bare-handed.
    /// </summary>
    public new void AttackTarget(Entity target)
    {
        if (target == null || IsDead)
        {
            return;
        }
        ItemStack current = Inventory.CurrentItem;
        target.DamageEntity(current != null && current.Item != null ? current.Item.DamageVsEntity : 1, this);
    }

    /// <summary>
    /// Armour takes away 4 % of the damage per point and wears by the damage; the rest lowers the
    /// health and knocks the player back. At 0 health the player dies. Creative players take none.
    /// </summary>
    public override void DamageEntity(int damage, Entity source = null)
    {
        if (IsDead || damage <= 0 || !Globals.IsSurvival)
        {
            return;
        }
        int armor = Inventory.TotalArmorValue;
        if (armor > 0)
        {
            Inventory.DamageArmor(damage);
        }
        int scaled = damage * (25 - armor) + _armorDamageRemainder;
        _armorDamageRemainder = scaled % 25;
        Health = Mathf.Max(0, Health - scaled / 25);
        if (source != null && source != this)
        {
            Vector3 away = Position - source.Position;
            away.y = 0f;
            Motion += away.normalized * 0.4f + new Vector3(0f, 0.3f, 0f);
            RevengeTarget = source as LivingEntity;
        }
        if (NotifyPlayerDamaged != null)
        {
            NotifyPlayerDamaged();
        }
        if (IsDead)
        {
            MoveForward = MoveStrafing = 0f;
            if (DieAction != null)
            {
                DieAction();
            }
        }
    }

    /// <summary>
    /// Adds the effect, replacing one of the same potion, and tells the listeners.
    /// </summary>
    public void AddPotionEffect(PotionEffect effect)
    {
        _activePotions[effect.PotionId] = effect;
        DoNotifyAddPotionEffect(Potion.GetPotion(effect.PotionId));
    }

    public void DoNotifyAddPotionEffect(Potion potion)
    {
        if (potion != null && NotifyAddPotionEffect != null)
        {
            NotifyAddPotionEffect(potion);
        }
    }

    /// <summary>
    /// Effects act once a tick and end when their duration runs out.
    /// </summary>
    public override void OnLivingUpdate()
    {
        base.OnLivingUpdate();
        UpdateFoodStats();
        if (_activePotions.Count == 0)
        {
            return;
        }
        foreach (PotionEffect effect in new List<PotionEffect>(_activePotions.Values))
        {
            Potion potion = Potion.GetPotion(effect.PotionId);
            if (potion != null && !IsDead)
            {
                Health = Mathf.Clamp(Health + potion.GetHealthChange(effect), 1, MaxHealth);
            }
            if (--effect.Duration <= 0)
            {
                _activePotions.Remove(effect.PotionId);
                if (NotifyRemovePotionEffect != null)
                {
                    NotifyRemovePotionEffect();
                }
            }
        }
    }

    protected override void AwakeInternal()
    {
        Instance = this;
        base.AwakeInternal();
        UpdateSafeLook();
    }

    protected override void UpdateInternal()
    {
        base.UpdateInternal();
        UpdateSafeLook();
    }

    protected override void DestroyInternal()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        base.DestroyInternal();
    }

    /// <summary>
    /// The player is not kept in the chunks' entity lists.
    /// </summary>
    protected override void SetChunk(Chunk chunk)
    {
    }

    private void UpdateSafeLook()
    {
        Quaternion look = Rotation;
        lock (_lookLock)
        {
            _safeLook = look;
        }
    }
    private bool _isGravity = true;

    public bool IsGravity
    {
        get { return _isGravity; }
        set
        {
            _isGravity = value;
            Motion = Vector3.zero;
            FallDistance = 0f;
        }
    }

    /// <summary>
    /// The world spawn and the bed the player slept in last, as map positions; (-1, -1, -1) for none.
    /// </summary>
    public Vector3i SpawnWorldPosition { get; set; }

    public Vector3i SpawnBedPosition { get; set; }

    public const short MaxFoodLevel = 20;

    private short _foodLevel = MaxFoodLevel;
    private float _foodSaturationLevel = 5f;

    public short FoodLevel
    {
        get { return _foodLevel; }
        set { _foodLevel = value; }
    }

    /// <summary>
    /// Spent before the food level while the player works; never above the food level.
    /// </summary>
    public float FoodSaturationLevel
    {
        get { return _foodSaturationLevel; }
        set { _foodSaturationLevel = value; }
    }

    /// <summary>
    /// Work done since the last point of saturation or food was spent; 4 spend one.
    /// </summary>
    public float FoodExhaustionLevel { get; set; }

    /// <summary>
    /// Ticks towards the next point of health healed (well fed) or lost (starving), 80 a point.
    /// </summary>
    public int FoodTickTimer { get; set; }

    private const float FlySpeed = 0.5f;

    /// <summary>
    /// Descending while flying.
    /// </summary>
    public bool IsMoveDown { get; set; }

    public bool IsSneaking { get; private set; }

    public new PlayerModel Model
    {
        get { return (PlayerModel)base.Model; }
    }

    protected override float LandMovementFactor
    {
        get { return IsSneaking ? 0.03f : base.LandMovementFactor; }
    }

    public void Look(Quaternion rotation)
    {
        Rotation = rotation;
    }

    /// <summary>
    /// Sneaking walks slowly with the eyes a little lower, and does not step off edges.
    /// </summary>
    public void Crouch()
    {
        IsSneaking = true;
        Head.localPosition = new Vector3(0f, EyeHeight - 0.08f, 0f);
    }

    public void CrouchReleased()
    {
        IsSneaking = false;
        Head.localPosition = new Vector3(0f, EyeHeight, 0f);
    }

    public void SetPosition(Vector3 position)
    {
        Position = position;
        Motion = Vector3.zero;
        FallDistance = 0f;
    }

    public void SetPosition(Vector3i mapPosition)
    {
        SetPosition(Vector3i.Map2UnityPosition(mapPosition));
    }

    /// <summary>
    /// Selects a hot bar slot (the first for -1, no saved choice) and takes its stack in hand.
    /// </summary>
    public void SetCurrentItem(int index)
    {
        Inventory.CurrentItemIndex = Mathf.Clamp(index, 0, Inventory.HotBar.Length - 1);
        SetCurrentItem(Inventory.HotBar[Inventory.CurrentItemIndex]);
    }

    public void SetCurrentItem(ItemStack itemStack)
    {
        Inventory.CurrentItem = itemStack;
        if (Model != null && Model.ItemGo != null)
            Model.ItemGo.ItemStack = itemStack;
    }

    /// <summary>
    /// One tick: walking under gravity, or flying (no gravity, up while jumping, down while moving
    /// down). A jump request lasts one tick. Sneaking on the ground keeps the player on the edge.
    /// </summary>
    protected override void OnUpdate()
    {
        Vector3 start = Position;
        bool grounded = IsGrounded;
        if (_isGravity)
            base.OnUpdate();
        else
            Fly();
        IsJumping = false;
        if (IsSneaking && _isGravity && grounded && !HasGroundUnder(Position))
        {
            Position = start;
            Motion = Vector3.zero;
            IsGrounded = true;
        }
    }

    private void Fly()
    {
        Vector3 move = Quaternion.Euler(0f, Transform.eulerAngles.y, 0f) * new Vector3(-MoveStrafing, 0f, MoveForward);
        if (move.sqrMagnitude > 1f)
            move.Normalize();
        move.y = (IsJumping ? 1f : 0f) - (IsMoveDown ? 1f : 0f);
        Motion = move * FlySpeed;
        MoveEntity(Motion);
        FallDistance = 0f;
        UpdateChunk();
        ProcessEntityLighting();
    }

    private bool HasGroundUnder(Vector3 position)
    {
        float half = Width * 0.5f - 0.01f;
        for (int i = 0; i < 4; i++)
        {
            var corner = new Vector3(position.x + (i < 2 ? -half : half), position.y - 0.01f, position.z + (i % 2 == 0 ? -half : half));
            BlockData data = Map.GetBlockData(Vector3i.Unity2MapPosition(corner));
            if (data.IsObstacle || data.IsStub)
                return true;
        }
        return false;
    }

    public event Action RespawnAction;

    /// <summary>
    /// Where to stand at a spawn point (map position) once its chunks are loaded: beside the bed
    /// when it is a bed, else the first place upwards with two free blocks.
    /// </summary>
    public Vector3i GetRespawnPosition(Vector3i spawnPosition)
    {
        if (Map.GetBlockData(spawnPosition).Block == BlockSet.Instance["Bed"])
        {
            for (int i = 0; i < 4; i++)
                if (HasRoom(spawnPosition + Vector3i.Directions[i]))
                    return spawnPosition + Vector3i.Directions[i];
        }
        var position = spawnPosition;
        while (!HasRoom(position) && position.y < Chunk.SizeY - 2)
            position += Vector3i.Up;
        return position;
    }

    /// <summary>
    /// Puts the player, standing still, at the map position.
    /// </summary>
    public void RestorePlayerPosition(Vector3i position)
    {
        SetPosition(position);
        MoveForward = MoveStrafing = 0f;
        IsJumping = false;
    }

    /// <summary>
    /// Back to full health at the respawn position; the listeners carry on the game.
    /// </summary>
    public void DoPlayerRespawn()
    {
        Health = MaxHealth;
        if (RespawnAction != null)
            RespawnAction();
    }

    private static bool HasRoom(Vector3i position)
    {
        return Map.GetBlockData(position).IsTransparent && Map.GetBlockData(position + Vector3i.Up).IsTransparent;
    }

    /// <summary>
    /// Rotten flesh and spider eyes poison the eater.
    /// </summary>
    private static readonly short[] PoisonousFood = { 70, 173 };

    private int _shownHealth = -1, _shownFood = -1, _healthHighlight, _foodHighlight;
    private bool _shownPoisoned;
    private Vector3 _lastTickPosition;

    /// <summary>
    /// Health, and whether the bar flashes for a change.
    /// </summary>
    public event Action<int, bool> HealthsChanged;

    /// <summary>
    /// Food level, and whether the bar flashes for a change.
    /// </summary>
    public event Action<int, bool> NotifyHungerStateChanged;

    public event Action<bool> NotifyPoisonStateChanged;

    /// <summary>
    /// Food is in hand and the player is hungry.
    /// </summary>
    public bool ReadyToEat
    {
        get
        {
            ItemStack current = Inventory.CurrentItem;
            return !IsDead && FoodLevel < MaxFoodLevel && current != null && current.StackSize > 0 && current.Item != null && current.Item.FoodValue > 0;
        }
    }

    /// <summary>
    /// Eats one of the food in hand: its food points, and saturation of 1.2 a point.
    /// </summary>
    public void Eat()
    {
        if (!ReadyToEat)
        {
            return;
        }
        ItemStack food = Inventory.CurrentItem;
        FoodLevel = (short)Mathf.Min(FoodLevel + food.Item.FoodValue, MaxFoodLevel);
        FoodSaturationLevel = Mathf.Min(FoodSaturationLevel + food.Item.FoodValue * 1.2f, FoodLevel);
        if (Array.IndexOf(PoisonousFood, food.ItemId) >= 0)
        {
            AddPotionEffect(new PotionEffect(Potion.Poison.Id, 100, 0));
        }
        food.StackSize--;
        Inventory.ClearEmptyStacks();
    }

    /// <summary>
    /// Sleeping is for the night, with no monster within 8 blocks.
    /// </summary>
    public bool CanSleep()
    {
        return !IsDead && TimeController.Instance != null && !TimeController.Instance.IsDaytime && !IsEnemyNearby();
    }

    public bool IsEnemyNearby()
    {
        return GetEntitiesInRange<EntityMob>(Position, 8f).Exists(mob => !mob.IsDead);
    }

    public void OnBlockDestroyed()
    {
        AddExhaustion(0.025f);
    }

    /// <summary>
    /// Back to life well fed and without effects, at the bed slept in last or else the world spawn;
    /// the map optimizer loads the chunks there and brings the player back with full health.
    /// </summary>
    public void Respawn()
    {
        FoodLevel = MaxFoodLevel;
        FoodSaturationLevel = 5f;
        FoodExhaustionLevel = 0f;
        FoodTickTimer = 0;
        _activePotions.Clear();
        if (NotifyRemovePotionEffect != null)
        {
            NotifyRemovePotionEffect();
        }
        Motion = Vector3.zero;
        FallDistance = 0f;
        Vector3i spawn = SpawnBedPosition.y >= 0 ? SpawnBedPosition : SpawnWorldPosition;
        ((MapOptimizer)FindObjectOfType(typeof(MapOptimizer))).LoadRespawnChunks(spawn);
    }

    public override void Jump()
    {
        base.Jump();
        AddExhaustion(0.2f);
    }

    private void AddExhaustion(float amount)
    {
        FoodExhaustionLevel = Mathf.Min(FoodExhaustionLevel + amount, 40f);
    }

    /// <summary>
    /// One tick of the food rules: walking and hurts tire the player; tiredness spends saturation,
    /// then food; well fed (18+) heals a point every 80 ticks, starving hurts down to 1 health. Then
    /// tells the bars what changed: a change flashes for 10 ticks.
    /// </summary>
    private void UpdateFoodStats()
    {
        Vector3 moved = Position - _lastTickPosition;
        _lastTickPosition = Position;
        if (!IsDead && Globals.IsSurvival)
        {
            if (IsGrounded || IsInWater)
            {
                AddExhaustion(Mathf.Min(new Vector2(moved.x, moved.z).magnitude, 1f) * 0.01f);
            }
            if (_shownHealth > Health)
            {
                AddExhaustion(0.3f);
            }
            if (FoodExhaustionLevel > 4f)
            {
                FoodExhaustionLevel -= 4f;
                if (FoodSaturationLevel > 0f)
                {
                    FoodSaturationLevel = Mathf.Max(FoodSaturationLevel - 1f, 0f);
                }
                else
                {
                    FoodLevel = (short)Mathf.Max(FoodLevel - 1, 0);
                }
            }
            bool heal = FoodLevel >= 18 && Health < MaxHealth;
            if ((heal || (FoodLevel <= 0 && Health > 1)) && ++FoodTickTimer >= 80)
            {
                FoodTickTimer = 0;
                if (heal)
                {
                    Health++;
                    AddExhaustion(3f);
                }
                else
                {
                    DamageEntity(1);
                }
            }
            else if (!heal && FoodLevel > 0)
            {
                FoodTickTimer = 0;
            }
        }
        Follow(Health, ref _shownHealth, ref _healthHighlight, HealthsChanged);
        Follow(FoodLevel, ref _shownFood, ref _foodHighlight, NotifyHungerStateChanged);
        bool poisoned = _activePotions.ContainsKey(Potion.Poison.Id);
        if (poisoned != _shownPoisoned)
        {
            _shownPoisoned = poisoned;
            if (NotifyPoisonStateChanged != null)
            {
                NotifyPoisonStateChanged(poisoned);
            }
        }
    }

    private static void Follow(int value, ref int shown, ref int highlight, Action<int, bool> handler)
    {
        if (value != shown)
        {
            highlight = shown < 0 ? 0 : 10;
            shown = value;
        }
        else if (highlight == 0 || --highlight > 0)
        {
            return;
        }
        if (handler != null)
        {
            handler(value, highlight > 0);
        }
    }
}
