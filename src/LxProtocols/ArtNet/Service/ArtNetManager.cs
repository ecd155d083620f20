/*
 * Shares one socket handle per local interface address among outputs and ticks every handle.
 * GetSocket creates a handle on the first request and calls Attach on every request, so each call
 * must be paired with a Release. Stop empties the table under the lock, then closes the handles
 * outside it and ignores any error from a close.
 */
using PelreLia.App;
using System.Collections.Generic;
using System.Net;

namespace PelreLia.LxProtocols.ArtNet.Service
{
    class ArtNetManager
    {
        public string HostName => core.HostName;

        private readonly App.Core core;
        private readonly IDictionary<IPAddress, ArtNetSocketHandle> sockets = new Dictionary<IPAddress, ArtNetSocketHandle>();

        public ArtNetManager(App.Core core)
        {
            this.core = core;
        }

        public IArtNetSocket GetSocket(IPAddress interfaceAddress)
        {
            lock (sockets)
            {
                if (!sockets.TryGetValue(interfaceAddress, out ArtNetSocketHandle handle))
                {
                    // Handles are not removed here. A handle that was released stays in the table
                    // and reopens its socket on the next Attach.
                    handle = sockets[interfaceAddress] = new ArtNetSocketHandle(this, interfaceAddress);
                }

                handle.Attach();

                return handle;
            }
        }

        public void Start()
        {
        }

        public void OnTick()
        {
            lock (sockets)
            {
                // Handles tick while the lock is held, so a GetSocket call waits until all of them
                // have ticked.
                foreach (ArtNetSocketHandle handle in sockets.Values)
                {
                    handle.OnTick();
                }
            }
        }

        public void Stop()
        {
            ICollection<ArtNetSocketHandle> socketHandles;

            lock (sockets)
            {
                socketHandles = new List<ArtNetSocketHandle>(sockets.Values);
                sockets.Clear();
            }

            foreach (ArtNetSocketHandle handle in socketHandles)
            {
                try
                {
                    handle.Close();
                }
                catch
                { }
            }
        }
    }
}
