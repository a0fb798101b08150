using UnityEngine;

/// <summary>
/// Now and then a creature looks about in a random direction for 1 to 2 seconds and plays one of
/// its idle animations.
/// </summary>
public class EntityAiLookIdle : EntityAiBase
{
    private readonly Mob _mob;
    private Vector3 _direction;
    private int _idleTime;

    public EntityAiLookIdle(Mob mob)
    {
        _mob = mob;
        MutexBits = 3;
    }

    public override bool ShouldExecute()
    {
        return RandomInt(50) == 0;
    }

    public override bool ContinueExecuting()
    {
        return _idleTime >= 0;
    }

    public override void StartExecuting()
    {
        float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
        _direction = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
        _idleTime = 20 + RandomInt(20);
        _mob.PlayIdleAnimation();
    }

    public override void UpdateTask()
    {
        _idleTime--;
        _mob.LookHelper.SetLookPosition(_mob.Position + _direction + new Vector3(0f, _mob.EyeHeight, 0f));
    }
}
