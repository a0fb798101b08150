/// <summary>
/// Young horse that starts at GrowingAge -24000, adds a follow-parent task at priority 4, the slot
/// Horse leaves free, and on each state-change notification spawns an adult horse with its rotation
/// and motion, then disposes itself.
/// </summary>
public class Foal : Horse
{
	#region Constructors

	public Foal()
	{
		SetSize(0.8F, 1.3F);
	}

	#endregion

	#region Properties

	public override int MaxHealth
	{
		get
		{
			return 6;
		}
	}

	public override string Id
	{
		get
		{
			return "Foal";
		}
	}

	#endregion

	#region Methods

	protected override void AwakeInternal()
	{
		GrowingAge = -24000;
		base.AwakeInternal();
        
		Tasks.AddTask(4, new EntityAiFollowParent(this, 0.25F));
        NotifyChangeMobState += OnMobGrows;
	}

    private void OnMobGrows()
    {
        var adult = MobGenerator.ForceSpawnMob(EntityList.Instance.GetMobPrefabById("Horse"), Position);
        adult.Rotation = Rotation;
        adult.Motion = Motion;
        Dispose();
    }

	#endregion
}
