/*
 * Base for reference-counted OSC ports: each Open adds a user, each Close or Dispose removes one,
 * and when the count reaches exactly zero the subclass's ClosePort runs and Closed fires, which
 * the manager uses to forget the endpoint.
 */
#region

using System;

#endregion

namespace PelreLia.OSC.Endpoints
{
    internal abstract class OSCEndpoint : IDisposable
    {
        private bool connected = false;
        private int  referenceCount = 0;

        internal abstract void ClosePort();

        protected OSCEndpoint() {}

        internal event EventHandler ConnectedChanged;

        public event EventHandler Closed;

        internal bool   Connected                       {
            get { return connected; }
            set {
                // Assigns and compares in one step, so ConnectedChanged fires only when the value
                // actually changes.
                if (connected != (connected = value)) {
                    ConnectedChanged?.Invoke( this, EventArgs.Empty);
                }
            }
        }
        internal string Key           { get; set; }
        public   int    Port          { get; protected set; }

        internal void Open() {
            referenceCount++;
        }

        public void Close() {
            referenceCount--;
            // Only the step down to exactly zero closes the port; earlier Close calls just release
            // one share.
            if (referenceCount == 0) {
                ClosePort();
                OnClosed();
            }
        }

        public void Dispose() {
            Close();
        }

        protected virtual void OnClosed() {
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
