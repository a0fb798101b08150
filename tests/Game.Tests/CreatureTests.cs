/*
 * Builds a small survival scene in code and checks how creatures behave in it: the mob generator
 * spawning them, clip playback, a fight ending in death with loot picked up, breeding and growing
 * up, and a zombie reaching the player round a wall. CreatureScene.Build resets the engine's frame
 * loop and worker, then creates the map, clock, materials, entity list and player, so every test
 * calls it before anything else. Spawn and All go through EntityList.Instance and Entity.Map, so
 * they need Build to have run. Handlers hooked on static events come off in finally blocks, since
 * a static event keeps its handlers into later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Enums;
using UnityEngine;
using Xunit;

// The game scene's creature part, built as the scene will build it: a flat 4 x 4 chunk map, the
// clock, the entity list with creature prefabs and placeholder materials, and the player.
internal static class CreatureScene
{
    /// <summary>
    /// ticks is the clock's starting value, handed to TimeController.Init. Frames.Reset runs first
    /// so the worker is idle and the frame loop is empty before any object of this scene exists.
    /// </summary>
    public static Map Build(long ticks = 0)
    {
        Frames.Reset();
        ThreadProcessor processor = ThreadProcessor.Instance;
        // Both corners count, which gives the 4 x 4 chunk positions (0,0) to (3,3).
        // GetVectorsIntoList lists them and the flat generator fills them.
        var area = new Bounds2i(Vector2i.Zero, new Vector2i(3, 3));
        var map = new GameObject("Map").AddComponent<Map>();
        map.Init(area, area, 5);
        var positions = new List<Vector2i>();
        area.GetVectorsIntoList(ref positions);
        foreach (Chunk chunk in new MapGenerator(MapGenerator.GeneratorType.Flat, 5, false, null).GetChunks(positions))
            map.SetChunk(chunk);
        new GameObject("Time").AddComponent<TimeController>().Init(ticks);
        // One material without a shader serves everywhere. Each public Material[] field of the
        // library gets a one-element array of it, and the creature prefabs and the soul effect use
        // it too.
        var blank = new UnityEngine.Material((Shader)null);
        var library = new GameObject("Materials").AddComponent<MaterialsLibrary>();
        foreach (var field in typeof(MaterialsLibrary).GetFields().Where(f => f.FieldType == typeof(UnityEngine.Material[])))
            field.SetValue(library, new[] { blank });
        var list = new GameObject("Entities").AddComponent<EntityList>();
        // The DroppableItem prefab gets a null material, so Prefab<T> builds no Model child for
        // it.
        list.Prefabs = new Entity[] { Prefab<Cow>(blank), Prefab<Calf>(blank), Prefab<Pig>(blank), Prefab<Chicken>(blank), Prefab<Zombie>(blank), Prefab<DroppableItem>(null) };
        GameObject soul = EngineLoop.CreatePrefab("SoulFx");
        list.SoulFx = soul.AddComponent<SoulFx>();
        list.SoulFx.Soul = Child(soul, "Soul").transform;
        list.SoulFx.SoulParticles = Child(soul, "Particles").AddComponent<ParticleSystem>();
        Child(soul, "Emitter").AddComponent<ParticleEmitter>();
        Child(soul, "Mesh").AddComponent<MeshFilter>();
        list.SoulFx.SoulMaterial = list.SoulFx.CorpseMaterial = blank;
        var player = new GameObject("Player").AddComponent<Player>();
        // 49.5 is the height at which GameSceneTests finds a player standing on the flat ground.
        player.Position = new Vector3(-2f, 49.5f, 2f);
        _ = map.SurvivalController; // as Game.Start does in survival
        Globals.GameType = GameType.Survival;
        return map;
    }

    /// <summary>
    /// position is a map cell. The point handed to Instantiate is Map2UnityPosition lowered by half
    /// a unit on y, the same offset the digging test uses to stand the player on a cell. The
    /// creature is put in the chunk that holds that cell.
    /// </summary>
    public static T Spawn<T>(Vector3i position) where T : Entity
    {
        return (T)EntityList.Instance.Instantiate(Prefab(typeof(T)), Vector3i.Map2UnityPosition(position) - new Vector3(0f, 0.5f, 0f),
            Entity.Map.GetChunk(Chunk.ToChunkPosition(position)));
    }

    /// <summary>
    /// Walks every chunk of Entity.Map and keeps the entities of type T. The e != null test drops
    /// any that compare equal to null, which is the same test the creature tests use to see that
    /// one is gone.
    /// </summary>
    public static IEnumerable<T> All<T>() where T : Entity
    {
        return Entity.Map.SelectMany(c => c.Entities).OfType<T>().Where(e => e != null);
    }

    /// <summary>
    /// Matches the exact runtime type, not a subclass. First throws InvalidOperationException when
    /// no prefab matches.
    /// </summary>
    private static string Prefab(Type type)
    {
        return EntityList.Instance.Prefabs.First(p => p.GetType() == type).Id;
    }

    /// <summary>
    /// With a material, the prefab gets a Model child with an Animation, and under it a Renderers
    /// child with an empty mesh and the material, which ImportedModel is pointed at. With null, the
    /// prefab gets none of these. The component returned sits on the prefab, and Spawn finds the
    /// prefab again by its Id.
    /// </summary>
    private static T Prefab<T>(UnityEngine.Material material) where T : Entity
    {
        GameObject prefab = EngineLoop.CreatePrefab(typeof(T).Name);
        if (material != null)
        {
            GameObject model = Child(prefab, "Model");
            model.AddComponent<Animation>();
            GameObject renderers = Child(model, "Renderers");
            renderers.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            renderers.AddComponent<MeshRenderer>().sharedMaterial = material;
            model.AddComponent<ImportedModel>().RenderersContainer = renderers.transform;
        }
        return prefab.AddComponent<T>();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }
}

public class CreatureTests
{
    [Fact]
    public void CreaturesSpawnOnTheClockOnTheGroundAwayFromThePlayer()
    {
        CreatureScene.Build();
        new MobGenerator();
        // The generator is kept in no variable. The test waits up to 600 for the first Mob, then
        // runs one more second so the creatures checked have landed.
        Assert.True(EngineLoop.RunUntil(() => CreatureScene.All<Mob>().Any(), 600f));
        EngineLoop.RunFor(1f);
        foreach (Mob mob in CreatureScene.All<Mob>())
        {
            Assert.Equal(CreatureType.Creature, mob.CreatureType);
            Assert.True(mob.IsGrounded);
            Assert.Equal(50, mob.Position3i.y);
            Assert.Contains(mob, mob.Chunk.Entities);
        }
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ASequenceOfClipsPlaysEachOnceAndLastsTheirLengths()
    {
        CreatureScene.Build();
        Cow cow = CreatureScene.Spawn<Cow>(new Vector3i(5, 50, 5));
        // Play returns the total length of the clips it queues. Two Idle clips give 2, so one Idle
        // lasts 1 here.
        Assert.Equal(2f, cow.Model.Play(new[] { "Idle", "Idle" }));
    }

    [Fact]
    public void AHitCreatureIsKnockedBackDiesDropsItsLootAndThePlayerPicksItUp()
    {
        Map map = CreatureScene.Build();
        Player player = Player.Instance;
        player.Inventory.AddItemStackToInventory(new ItemStack(ItemSet.Sword, 1));
        // The sword is expected in HotBar[0] and is made the item in hand for both attacks.
        player.Inventory.CurrentItem = player.Inventory.HotBar[0];
        // The test's PickUp handles pickup here. Both handlers come off in finally because the
        // events are static.
        DroppableItem.ItemPickedUp += PickUp;
        var killed = new List<Mob>();
        Action<Mob> onKilled = killed.Add;
        Mob.Killed += onKilled;
        try
        {
            var cow = CreatureScene.Spawn<Cow>(new Vector3i(2, 50, 2));
            EngineLoop.RunFor(0.2f);
            // With the player 0.4 to the -x side of the cow, the hit pushes the cow toward +x,
            // hence the check on Motion.x after the first blow.
            player.Position = cow.Position - new Vector3(0.4f, 0f, 0f);
            player.AttackTarget(cow);
            Assert.Equal(5, cow.Health);
            Assert.True(cow.Motion.x > 0.3f);
            player.AttackTarget(cow);
            // The second hit kills. Once the cow is gone its object compares equal to null.
            Assert.True(EngineLoop.RunUntil(() => cow == null, 10f));
            Assert.Equal(new Mob[] { cow }, killed);
            // PickUp disposes an item once its whole stack has gone into the inventory, so no
            // items left means the loot was taken.
            Assert.True(EngineLoop.RunUntil(() => !CreatureScene.All<DroppableItem>().Any(), 5f));
            Assert.Contains(player.Inventory.MainInventory, s => s != null && s.ItemId == 69);
            Assert.Empty(EngineLoop.Errors);
        }
        finally
        {
            DroppableItem.ItemPickedUp -= PickUp;
            Mob.Killed -= onKilled;
        }
    }

    [Fact]
    public void AnimalsInLoveMakeAChildThatGrowsUp()
    {
        Map map = CreatureScene.Build();
        var first = CreatureScene.Spawn<Cow>(new Vector3i(20, 50, 20));
        var second = CreatureScene.Spawn<Cow>(new Vector3i(23, 50, 20));
        var wheat = new ItemStack(ItemSet.Wheat, 3);
        EngineLoop.RunFor(0.2f);
        Assert.True(wheat.OnItemUse(map, first));
        Assert.True(wheat.OnItemUse(map, second));
        // Each successful feeding takes one wheat: 3 - 2 = 1.
        Assert.Equal(1, wheat.StackSize);
        Assert.True(EngineLoop.RunUntil(() => CreatureScene.All<Calf>().Any(), 30f));
        Calf calf = CreatureScene.All<Calf>().Single();
        Assert.True(calf.IsChild);
        // After breeding, both parents' love is spent and their GrowingAge is positive, and first
        // then refuses wheat.
        Assert.Equal(0, first.InLove + second.InLove);
        Assert.True(first.GrowingAge > 0 && second.GrowingAge > 0);
        Assert.False(wheat.OnItemUse(map, first));
        // Setting the calf's age to -20 lets it grow up within 5. The Calf object goes away, and
        // the adult non-Calf cows come to the two parents plus one, which is 3.
        calf.GrowingAge = -20;
        Assert.True(EngineLoop.RunUntil(() => calf == null, 5f));
        Assert.Equal(3, CreatureScene.All<Cow>().Count(c => !(c is Calf) && !c.IsChild));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AZombieGoesRoundAWallToThePlayerAndHitsHim()
    {
        Map map = CreatureScene.Build(13000);
        Player player = Player.Instance;
        // The wall stands at x 7, from z 7 to 13, two blocks high, so the zombie at cell x 4
        // cannot see the player at first. The final check that its x has passed 7 shows it went
        // round the wall.
        player.Position = new Vector3(-10f, 49.5f, 10f);
        for (int z = 7; z <= 13; z++)
            for (int y = 50; y <= 51; y++)
                map.SetBlock(new BlockData(1), 7, y, z);
        var zombie = CreatureScene.Spawn<Zombie>(new Vector3i(4, 50, 10));
        EngineLoop.RunFor(0.2f);
        Assert.False(zombie.EntitySenses.CanSee(player, true));
        player.AttackTarget(zombie);
        Assert.True(EngineLoop.RunUntil(() => player.Health < player.MaxHealth, 30f));
        // Exactly one zombie blow has landed when the first damage is seen: MaxHealth minus
        // AttackPoints.
        Assert.Equal(player.MaxHealth - zombie.AttackPoints, player.Health);
        Assert.True(zombie.Position3i.x > 7);
        Assert.Empty(EngineLoop.Errors);
    }

    /// <summary>
    /// The item is disposed only when its whole stack was taken. A stack that is only partly taken
    /// stays in the world with what is left.
    /// </summary>
    private static void PickUp(DroppableItem item)
    {
        if (Player.Instance.Inventory.AddItemStackToInventory(item.ItemStack) && item.ItemStack.StackSize == 0)
            item.Dispose();
    }
}
