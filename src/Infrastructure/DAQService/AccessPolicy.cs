namespace Infrastructure.DaqService
{
    /// <summary>
    /// for interceptor aware storage commands - 
    /// add, remove, update commands are protected for intercepot.
    /// </summary>
    public class AccessPolicy
    {
        private readonly bool force;
        private bool hardwareUnlocked;

        /// <summary>
        /// Force disables every attribute access check in AccessCheckBehavior.
        /// </summary>
        public AccessPolicy(bool force)
        {
            this.force = force;
        }

        public bool HardwareUnlocked { get { return hardwareUnlocked; } }

        public bool Force
        {
            get { return force; }
        }

        /// <summary>
        /// One-way switch; nothing shown here locks the hardware again.
        /// </summary>
        public void HardwareUnlock()
        {
            hardwareUnlocked = true;
        }
    }
}
