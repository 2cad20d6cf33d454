// Stand-in for the DSServerMap COM server, which is not on this machine: a managed connection
// point container whose one connection point, for _IServerEvents, advises and unadvises sinks by
// cookie and fires the server's five events on every advised sink.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DSServerMap;

namespace DSServerMapServer
{
    public class ServerStub : IConnectionPointContainer, IConnectionPoint
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        private readonly Dictionary<int, _IServerEvents> sinks = new Dictionary<int, _IServerEvents>();
        private int nextCookie = 1;

        /// <summary>The sinks advised now, by cookie.</summary>
        public ICollection<int> Cookies
        {
            get { return sinks.Keys; }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_IServerEvents).GUID)
            {
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
            ppCP = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = nextCookie++;
            sinks.Add(pdwCookie, (_IServerEvents)pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            if (!sinks.Remove(dwCookie))
            {
                throw new COMException("No sink advised with cookie " + dwCookie, CONNECT_E_NOCONNECTION);
            }
        }

        // The sinks advised when an event fires; a handler may unadvise while it runs.
        private List<_IServerEvents> Snapshot()
        {
            return new List<_IServerEvents>(sinks.Values);
        }

        public void FireConnect()
        {
            foreach (_IServerEvents sink in Snapshot()) sink.Connect();
        }

        public void FireConnectComplete()
        {
            foreach (_IServerEvents sink in Snapshot()) sink.ConnectComplete();
        }

        public void FireSend(int a, int b)
        {
            foreach (_IServerEvents sink in Snapshot()) sink.Send(a, b);
        }

        public void FireReceive(int a, int b)
        {
            foreach (_IServerEvents sink in Snapshot()) sink.Receive(a, b);
        }

        public void FireClose()
        {
            foreach (_IServerEvents sink in Snapshot()) sink.Close();
        }

        // The provider calls none of these.
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
        public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
    }
}
