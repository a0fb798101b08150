namespace Assets.Scripts.Settings
{
    /// <summary>
    /// Makes a creature jump on the tick after it is asked to.
    /// </summary>
    public class JumpEntityHelper
    {
        private readonly Mob _mob;
        private bool _jump;

        public JumpEntityHelper(Mob mob)
        {
            _mob = mob;
        }

        public void SetJumping()
        {
            _jump = true;
        }

        public void DoJump()
        {
            _mob.IsJumping = _jump;
            _jump = false;
        }
    }
}
