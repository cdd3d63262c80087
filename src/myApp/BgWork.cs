using System.Threading;
using System.Threading.Tasks;

namespace myApp
{
    /// <summary>A background job with its own cancellation and progress.</summary>
    public class BgWork
    {
        public Task task;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        public CancellationToken cancelToken => cancel.Token;
        public volatile bool Busy = false;
        public int progressVal = 0;
        public int progressMax = 0;
        public string name = "";
        public string message = "";

        public void Cancel()
        {
            cancel.Cancel();
        }

        /// <summary>Starts the task; false when there is none or it was started already.</summary>
        public bool Run()
        {
            if (task == null || task.Status != TaskStatus.Created) return false;
            Busy = true;
            // A job cancelled before it began never runs its own code, so it is released here.
            task.ContinueWith(t => Busy = false);
            task.Start();
            return true;
        }
    }

    public class BgWorkStartRsult
    {
        public bool started = false;
        public BgWork BgWork;
    }
}
