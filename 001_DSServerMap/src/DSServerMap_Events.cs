using System;
using System.Runtime.InteropServices;

namespace DSServerMap {
    /// <summary>
    /// Outgoing event interface of the server. Its Guid is the one Init() asks the connection point
    /// container for; every advised sink implements it.
    /// </summary>
    [ComImport, Guid("EBCBF115-4D75-11D3-BF99-000086139E6F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _IServerEvents {
        void Connect();
        void ConnectComplete();
        void Send(int a, int b);
        void Receive(int a, int b);
        void Close();
    }

    public delegate void _IServerEvents_ConnectEventHandler();
    public delegate void _IServerEvents_ConnectCompleteEventHandler();
    public delegate void _IServerEvents_SendEventHandler(int a, int b);
    public delegate void _IServerEvents_ReceiveEventHandler(int a, int b);
    public delegate void _IServerEvents_CloseEventHandler();

    /// <summary>
    /// The events a caller subscribes to. The runtime reads the attribute to find the provider
    /// that turns each subscription into an advised sink.
    /// </summary>
    [ComEventInterface(typeof(_IServerEvents), typeof(_IServerEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(false)]
    public interface _IServerEvents_Event {
        event _IServerEvents_ConnectEventHandler Connect;
        event _IServerEvents_ConnectCompleteEventHandler ConnectComplete;
        event _IServerEvents_SendEventHandler Send;
        event _IServerEvents_ReceiveEventHandler Receive;
        event _IServerEvents_CloseEventHandler Close;
    }

    /// <summary>
    /// Coclass interface of BrowserClass; it carries the Guid of its default interface.
    /// </summary>
    [ComImport, Guid("D2A7AF80-4F27-11D3-BF99-000086139E6F"), CoClass(typeof(BrowserClass))]
    public interface Browser : IBrowser {
    }

    /// <summary>
    /// Coclass interface of DSCheckinServiceManagerClass; it carries the Guid of its default interface.
    /// </summary>
    [ComImport, Guid("34B49CF5-6636-4BDA-A226-E7F9EB8F0F4E"), CoClass(typeof(DSCheckinServiceManagerClass))]
    public interface DSCheckinServiceManager : ICheckinServiceManager {
    }

    /// <summary>
    /// The server object that IBrowser.Init takes. Nothing here calls a member on it.
    /// </summary>
    public interface Server {
    }

    /// <summary>
    /// An item of an IPropCollection. Nothing here calls a member on it.
    /// </summary>
    public interface CustomProp {
    }

    internal sealed partial class _IServerEvents_EventProvider {
        /// <summary>
        /// Unadvises every sink still in the list and releases the connection point. Failures are
        /// swallowed, since Dispose must not throw.
        /// </summary>
        public void Finalize() {
            lock(this) {
                try {
                    if(m_ConnectionPoint != null) {
                        int count = m_aEventSinkHelpers.Count;
                        for(int i = 0; i < count; i++) {
                            var sink = (_IServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                        }
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                    }
                }
                catch(Exception) {
                }
                finally {
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
        }
    }
}
