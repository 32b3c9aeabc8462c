/*
 * Implements the presence interface with no behaviour: each Task-returning member passes an empty
 * lambda to ClTask.Run and returns that task, GetPresence yields nothing, and EmployeeUpdate is
 * never raised.
 */
using System.Threading.Tasks;

namespace IxveZa
{
    public class MockPresenceService : IPresenceService
    {
        public MockPresenceService ()
        {
        }

        #region IPresenceService implementation

        /// <summary>
        /// Declared only to satisfy the interface; nothing in this class invokes it, so subscribers
        /// receive no updates.
        /// </summary>
        public event System.EventHandler<EmployeeUpdateEventArgs> EmployeeUpdate;

        /// <summary>
        /// Both arguments, including a null location, are ignored.
        /// </summary>
        public System.Threading.Tasks.Task SetPresence (PresenceState presenceState, IAppLocation location = null)
        {
            return ClTask.Run (() => {
            });
        }

        public PresenceDescriptor GetPresence (int employeeId)
        {
            // Returns null, not an Offline descriptor, so callers must handle null.
            return null;
        }

        /// <summary>
        /// Typing and speaking signals are discarded.
        /// </summary>
        public System.Threading.Tasks.Task SignalTyping (IAppLocation location, bool isTyping)
        {
            return ClTask.Run (() => {
            });
        }

        public System.Threading.Tasks.Task SignalSpeaking (IAppLocation location, bool isSpeaking)
        {
            return ClTask.Run (() => {
            });
        }

        public System.Threading.Tasks.Task SetLocation (IAppLocation location)
        {
            return ClTask.Run (() => {
            });
        }

        #endregion

    }

}
