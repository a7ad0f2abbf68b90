/*
 * Runs an action once after a delay, cancelling any run still pending.
 */
using System;
using System.Threading;

namespace IxtaVia.Client
{
    public class RetryTimer: IDisposable
    {
        private Timer _timer;
        public void Dispose()
        {
            // Cancel timer if present
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        public void RetryIn(Action action,int timeout)
        {
            Dispose();
            // A period of Timeout.Infinite makes the timer fire only once, on a thread-pool
            // thread.
            _timer = new Timer((o) => action()
                    , null, timeout, Timeout.Infinite
                );  
         }
    }

    
}
