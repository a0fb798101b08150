/*
 * Ranged mob that throws its own head. Awake spawns a PumpkinHeadStub from HeadPrefab and parents
 * it to NeckPlace as the visible head. An attack turns the mob to face the target and plays three
 * clip stages. Between the second and third stage it spawns a PumpkinHeadHead projectile and hides
 * the stub until the projectile's ImpactAction fires. Kill shows the stub again, and Dispose
 * destroys it on the main thread.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Tools;
using UnityEngine;

public class PumpkinHead : EntityMob, IRangedAttackMob
{
    public PumpkinHeadStub HeadPrefab;

    public Transform NeckPlace;

    public Transform HandPlace;

    PumpkinHeadStub _headInstance;

    public PumpkinHead()
    {
    }

    protected override void AwakeInternal()
    {
        base.AwakeInternal();

        // The stub is placed at the neck here, and PlaceHead then parents it so it moves with the
        // body.
        _headInstance = (PumpkinHeadStub) Instantiate(HeadPrefab);
        _headInstance.transform.position = NeckPlace.position;
        // The neck transform serves as Head.
        Head = NeckPlace;
        _idleAnimations = new List<IAnimation> {new SimpleIdleAnimation("Idle1"), new SimpleIdleAnimation("Idle2"), new SimpleIdleAnimation("Idle3")};

        MoveSpeed = 0.25f;
        Tasks.AddTask(0, new EntityAiSwimming(this));
        Tasks.AddTask(1, new EntityAiRestrictSun(this));
        Tasks.AddTask(2, new EntityAiFleeSun(this, 0.7f));
        Tasks.AddTask(4, new EntityAiArrowAttack(this, 0.7f, 20, 60, 15.0f));
        Tasks.AddTask(6, new EntityAiWander(this, MoveSpeed));
        Tasks.AddTask(7, new EntityAiWatchClosest(this, typeof (Player), 8.0f));
        Tasks.AddTask(7, new EntityAiLookIdle(this));
        TargetTasks.AddTask(1, new EntityAiHurtByTarget(this, false));
        TargetTasks.AddTask(2, new EntityAiNearestAttackableTarget(this, typeof (Player), 16.0f, 0, true));
        
        PlaceHead();
    }

    void PlaceHead()
    {
        // Returns early when there is no stub instance.
        if (_headInstance == null)
        {
            return;
        }

        _headInstance.gameObject.SetActive(true);
        _headInstance.transform.parent = NeckPlace;
        _headInstance.transform.position = NeckPlace.position;
        // Disables only the stub's component; its GameObject stays active and visible.
        _headInstance.enabled = false;
    }

    public override string Id
    {
        get { return "PumpkinHead"; }
    }

    public override int MaxHealth
    {
        get { return 20; }
    }

    protected override Material GetSkin()
    {
        return MaterialsLibrary.Instance.PumpkinHead.GetRandomItem();
    }

    protected override bool IsAfraidOfSunlight
    {
        get { return true; }
    }

    public override List<ItemStack> GetLoot()
    {
        var itemstacks = new List<ItemStack>();
        // A count of 0 adds no stack at all rather than an empty one.
        byte count = (byte) NGUITools.RandomRange(0, 2);
        if (count != 0)
        {
            itemstacks.Add(new ItemStack(ItemSet.Instance[86], count));
        }

        // Random.Range(0, 200) yields 0 to 199 and only 0 to 4 pass, a 5 in 200 (2.5 %) chance.
        if (CanDropRareItems && Random.Range(0, 200) < 5)
        {
            ItemStack rareItemStack = GetRareDropItem();
            if (rareItemStack != null)
            {
                itemstacks.Add(rareItemStack);
            }
        }

        return itemstacks;
    }

    public override ItemStack GetRareDropItem()
    {
        // Integer Random.Range excludes 3, so each of the three items comes up one time in three.
        switch (Random.Range(0, 3))
        {
            case 0:
                return new ItemStack(ItemSet.Instance[107], 1, 0);
            case 1:
                return new ItemStack(ItemSet.Instance[166], 1, 0);
            case 2:
                return new ItemStack(ItemSet.Instance[168], 1, 0);
            default:
                return null;
        }
    }

    protected IEnumerator Attack(LivingEntity livingEntity)
    {
        // Uses this mob's own height for the look point, so the turn stays horizontal.
        Vector3 lookAtPos = new Vector3(livingEntity.Position.x, Position.y, livingEntity.Position.z);
        Vector3 newRotation = Quaternion.LookRotation(lookAtPos - Position).eulerAngles;

        StartCoroutine(Rotate(newRotation));
        Model.Stop();
        yield return new WaitForSeconds(Model.Play("AttackBegin"));

        yield return new WaitForSeconds(Model.Play("AttackMiddle"));

        // Aims from the neck at the target's position raised by the player's eye height, whatever
        // the target is.
        Ray ray = new Ray(NeckPlace.position, livingEntity.Position - NeckPlace.position + new Vector3(0, Player.Instance.EyeHeight, 0));
        Vector2i chunkPos = Chunk.ToChunkPosition(ray.origin);
        // The projectile is created in the chunk that contains the ray origin.
        PumpkinHeadHead head = (PumpkinHeadHead) EntityList.Instance.Instantiate("PumpkinHeadHead", NeckPlace.position,  Map.GetChunk(chunkPos));
        head.ImpactAction += OnHeadImpact;
        head.Initialize(this, ray);
        
        // Hidden while the thrown head is in flight; OnHeadImpact shows it again.
        _headInstance.gameObject.SetActive(false);
        PlayAttackSound();

        yield return new WaitForSeconds(Model.Play("AttackEnd"));
    }

    void OnHeadImpact()
    {
        _headInstance.gameObject.SetActive(true);
    }

    public void AttackEntityWithRangedAttack(LivingEntity livingEntity)
    {
        // Reactivates the stub before each throw starts.
        _headInstance.gameObject.SetActive(true);
        StartCoroutine(Attack(livingEntity));
    }

    public override float EyeHeight
    {
        get
        {
            // Measured from the neck bone, so the value follows the model's pose rather than a
            // fixed number.
            return NeckPlace.position.y - Position.y;
        }
    }

    public override void Kill()
    {
        base.Kill();
        // The stub is shown again on death, even if a throw is still in flight.
        _headInstance.gameObject.SetActive(true);
    }

    public override void Dispose()
    {
        // The head is removed before base.Dispose runs.
        DisposeHead();
        base.Dispose();
    }

    private void DisposeHead()
    {
        System.Action action = () =>
        {
            if (_headInstance != null)
            {
                Destroy(_headInstance.gameObject);
            }
        };

        // Destroy has to run on Unity's main thread, so calls from other threads are queued there
        // through ThreadProcessor.
        if (!ThreadProcessor.IsMainThread)
        {
            ThreadProcessor.AddTask(action, ThreadProcessor.Priority.MainThread, null);
        }
        else
        {
            action();
        }
    }
}
