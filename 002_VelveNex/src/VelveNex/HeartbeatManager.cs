using System;
using System.Timers;

namespace VelveNex
{

    /// <summary>
    /// Sends a heartbeat every HeartbeatIntervalMs and, after each tick, asks for a connection
    /// reset if no ack arrives within HeartbeatAckIntervalMs.
    /// </summary>
    public class HeartbeatManager : IDisposable
    {
        private Action<int, string> _sendHeartbeatAction;
        private Action _resetConnectionAction;
        private Timer _heartbeatTimer;
        private Timer _heartbeatAckTimer;
        private bool _isWaitingForAck;

        private const int HeartbeatAckIntervalMs = 30000;

        /// <summary>
        /// 5 * 60 * 1000 = 300000 ms, which is five minutes.
        /// </summary>
        private const int HeartbeatIntervalMs = 5 * 60 * 1000;

        public int LastStreamId { get; private set; }

        private object _lock = new object();
        public HeartbeatManager(Action<int, string> sendHeartbeatAction, Action resetConnectionAction)
        {
            _sendHeartbeatAction = sendHeartbeatAction;
            _resetConnectionAction = resetConnectionAction;

            _heartbeatTimer = new Timer(HeartbeatIntervalMs);
            _heartbeatTimer.Elapsed += HandleTimerElapsed;

            _heartbeatAckTimer = new Timer(HeartbeatAckIntervalMs);
            // Fires once per heartbeat; only the next tick arms it again.
            _heartbeatAckTimer.AutoReset = false;
            _heartbeatAckTimer.Elapsed += HandleAckTimerElapsed;
        }

        private void HandleAckTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // If we end up here, we didn't receive a q ACK so the connection is probably broken and needs to be reset
            if (_isWaitingForAck)
            {
                Logger.Info($"*** ACK NOT RECEIVED: Reset connection ***");
                _resetConnectionAction.Invoke();
            }
        }

        private void HandleTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // No heartbeat goes out until a stream id above 0 is known, yet the ack timer is still
            // armed. A reset is then requested 30 s later unless an ack comes. The flag is set
            // before sending, so an ack that arrives at once clears it.
            _isWaitingForAck = true;
            if (LastStreamId > 0)
            {
                // Send the heartbeat
                _sendHeartbeatAction.Invoke(LastStreamId, "TimerElapsed");
            }

            _heartbeatAckTimer.Start();
        }

        #region IDisposable Support

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // A second call to Dispose does nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose of managed resources
                    _heartbeatTimer.Dispose();
                    _heartbeatTimer = null;

                    _heartbeatAckTimer.Dispose();
                    _heartbeatAckTimer = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
     
        #endregion

        internal void Start(int lastStreamIdReceived)
        {
            LastStreamId = lastStreamIdReceived;
            // The first heartbeat goes out one full interval after Start; the ack timer is not
            // armed here.
            _heartbeatTimer.Start();
        }

        internal void Stop()
        {
            _heartbeatTimer.Stop();
            // Stopping the ack timer as well keeps a pending wait from requesting a reset after
            // Stop.
            _heartbeatAckTimer.Stop();
        }

        internal void ReceiveAck(int lastStreamIdReceived = 0)
        {
            lock (_lock)
            {
                // The id only grows; the default of 0 leaves it unchanged.
                if (lastStreamIdReceived > LastStreamId)
                {
                    LastStreamId = lastStreamIdReceived;
                }

                _isWaitingForAck = false;

                // Stop the ACK timer, we got one!
                _heartbeatAckTimer.Stop();

                // Reset the heartbeat timer
                _heartbeatTimer.Stop();
                // Restarting pushes the next heartbeat a full interval past this ack.
                _heartbeatTimer.Start();
            }
        }
    }
}
