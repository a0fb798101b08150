/// <summary>
/// A creature follows a player within 10 blocks who holds its favourite item, up to 2.5 blocks
/// away; a shy one stops when the player moves while close. It rests 100 ticks after.
/// </summary>
public class EntityAiTempt : EntityAiBase
{
    private readonly Mob _mob;
    private readonly float _speed;
    private readonly int _itemId;
    private readonly bool _scaredByPlayerMovement;
    private Player _player;
    private UnityEngine.Vector3 _playerPosition;
    private int _delay;

    public EntityAiTempt(Mob mob, float speed, int itemId, bool scaredByPlayerMovement)
    {
        _mob = mob;
        _speed = speed;
        _itemId = itemId;
        _scaredByPlayerMovement = scaredByPlayerMovement;
        MutexBits = 3;
    }

    public override bool ShouldExecute()
    {
        // The rest set by ResetTask counts down once per ShouldExecute call, so it lasts 100 calls
        // rather than 100 ticks.
        if (_delay > 0)
        {
            _delay--;
            return false;
        }
        _player = Player.Instance;
        // 100 is 10 squared, so the player must be within 10 blocks.
        if (!IsAlive(_player) || DistanceSquared(_mob, _player) > 100f)
        {
            return false;
        }
        ItemStack item = _player.Inventory.CurrentItem;
        return item != null && item.ItemId == _itemId;
    }

    public override bool ContinueExecuting()
    {
        // 36 is 6 squared: a shy mob within 6 blocks stops if the player has moved more than 0.1
        // blocks since the last check.
        if (_scaredByPlayerMovement && DistanceSquared(_mob, _player) < 36f)
        {
            if ((_player.Position - _playerPosition).sqrMagnitude > 0.01f)
            {
                return false;
            }
        }
        // The player's position is refreshed on each continue check, so movement is measured
        // between consecutive checks.
        _playerPosition = _player.Position;
        return ShouldExecute();
    }

    public override void StartExecuting()
    {
        _playerPosition = _player.Position;
    }

    public override void ResetTask()
    {
        _player = null;
        _mob.PathNavigate.ClearPathEntity();
        // This starts the rest countdown that ShouldExecute works through.
        _delay = 100;
    }

    public override void UpdateTask()
    {
        _mob.LookHelper.SetLookPositionWithEntity(_player);
        // 6.25 is 2.5 squared, so within 2.5 blocks the mob stops walking and only looks at the
        // player.
        if (DistanceSquared(_mob, _player) < 6.25f)
        {
            _mob.PathNavigate.ClearPathEntity();
        }
        else
        {
            _mob.PathNavigate.TryMoveToEntity(_player, _speed);
        }
    }
}
