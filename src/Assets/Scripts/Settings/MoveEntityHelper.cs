using UnityEngine;

namespace Assets.Scripts.Settings
{
    /// <summary>
    /// Walks a creature towards the position it was last told: it turns up to 30 degrees a tick,
    /// walks at the given speed, and jumps when the position is above its feet and close.
    /// </summary>
    public class MoveEntityHelper
    {
        private readonly Mob _mob;
        private Vector3 _target;
        private float _speed;
        private bool _update;

        public MoveEntityHelper(Mob mob)
        {
            _mob = mob;
        }

        public void SetMoveTo(Vector3 position, float speed)
        {
            _target = position;
            _speed = speed;
            _update = true;
        }

        public void Stop()
        {
            _update = false;
            _mob.MoveForward = 0f;
        }

        public void OnUpdateMoveHelper()
        {
            _mob.MoveForward = 0f;
            if (!_update)
            {
                return;
            }
            _update = false;
            Vector3 delta = _target - _mob.Position;
            float horizontal = delta.x * delta.x + delta.z * delta.z;
            if (horizontal + delta.y * delta.y < 2.5e-7f)
            {
                return;
            }
            Vector3 rotation = _mob.Rotation;
            float yaw = Mathf.Atan2(delta.x, delta.z) * Mathf.Rad2Deg;
            _mob.Rotation = new Vector3(rotation.x, Mathf.MoveTowardsAngle(rotation.y, yaw, 30f), rotation.z);
            _mob.AiMoveSpeed = _speed;
            _mob.MoveForward = 1f;
            if (delta.y > 0.1f && horizontal < 1f)
            {
                _mob.JumpHelper.SetJumping();
            }
        }
    }
}
