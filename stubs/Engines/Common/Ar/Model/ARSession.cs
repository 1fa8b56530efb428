// Stand-in for the AR session (the phone's camera tracking; not rebuilt here): whether it runs, is
// paused or has stopped.
namespace Common.Ar.Model
{
    public class ARSession
    {
        public enum SessionState
        {
            NotStarted,
            Running,
            Paused,
            Stopped
        }

        public SessionState State { get; private set; } = SessionState.NotStarted;

        /// <summary>
        /// Starts, or resumes a paused session; a stopped session stays stopped.
        /// </summary>
        public void Start()
        {
            if (State != SessionState.Stopped)
                State = SessionState.Running;
        }

        public void OnPause()
        {
            if (State == SessionState.Running)
                State = SessionState.Paused;
        }

        public void Stop()
        {
            State = SessionState.Stopped;
        }
    }
}
