using UnityEngine;

namespace Assets.Scripts.Settings
{
    /// <summary>
    /// Turns a creature's head towards the position it was last told, 10 degrees a tick and at
    /// most 75 degrees from the body; a creature standing still turns its body too. Not told, the
    /// head turns back.
    /// </summary>
    public class LookEntityHelper
    {
        private const float Speed = 10f;

        private readonly Mob _mob;
        private Vector3 _target;
        private bool _isLooking;
        private float _yaw;
        private float _pitch;

        public LookEntityHelper(Mob mob)
        {
            _mob = mob;
        }

        public void SetLookPositionWithEntity(Entity entity)
        {
            SetLookPosition(entity.Position + new Vector3(0f, entity.EyeHeight, 0f));
        }

        public void SetLookPosition(Vector3 position)
        {
            _target = position;
            _isLooking = true;
        }

        public void OnUpdateLook()
        {
            Vector3 rotation = _mob.Rotation;
            float yaw = 0f, pitch = 0f;
            if (_isLooking)
            {
                _isLooking = false;
                Vector3 delta = _target - (_mob.Position + new Vector3(0f, _mob.EyeHeight, 0f));
                float lookYaw = Mathf.Atan2(delta.x, delta.z) * Mathf.Rad2Deg;
                pitch = Mathf.Clamp(-Mathf.Atan2(delta.y, Mathf.Sqrt(delta.x * delta.x + delta.z * delta.z)) * Mathf.Rad2Deg, -40f, 40f);
                if (_mob.MoveForward == 0f)
                {
                    _mob.Rotation = new Vector3(rotation.x, Mathf.MoveTowardsAngle(rotation.y, lookYaw, Speed * 0.5f), rotation.z);
                }
                yaw = Mathf.Clamp(Mathf.DeltaAngle(_mob.Rotation.y, lookYaw), -75f, 75f);
            }
            _yaw = Mathf.MoveTowardsAngle(_yaw, yaw, Speed);
            _pitch = Mathf.MoveTowards(_pitch, pitch, Speed);
            _mob.SetHeadRotation(_yaw, _pitch);
        }
    }
}
