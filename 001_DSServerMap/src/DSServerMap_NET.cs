/*
 * Exposes a COM server's events and several COM classes and interfaces to .NET code. Subscribers
 * attach delegates to the events of _IServerEvents_EventProvider. On the first subscription it
 * asks the wrapped connection-point container for the _IServerEvents connection point, then
 * advises one new _IServerEvents_SinkHelper per delegate. The COM server calls the sinks' methods,
 * and each sink forwards only the event whose delegate it holds. Unsubscribing unadvises the
 * matching sink by its cookie and, when the last sink goes, releases the connection point so the
 * next subscription starts over. The remaining types declare COM classes, dual interfaces and an
 * integer enum whose dispatch IDs and marshaling attributes fix how calls reach the COM objects.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;

namespace DSServerMap {
    /// <summary>
    /// Hidden from type-library browsers. With ClassInterfaceType.None, COM sees this object only
    /// through the _IServerEvents interface it implements, which is what Advise hands to the
    /// server.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class _IServerEvents_SinkHelper : _IServerEvents {
        /// <summary>
        /// Each sink is created for a single subscription, so exactly one of these five delegates
        /// is set and the rest stay null. Because the event methods below check for null, calls for
        /// other event kinds that reach this sink do nothing.
        /// </summary>
        public _IServerEvents_ConnectEventHandler m_ConnectDelegate;
        public _IServerEvents_ConnectCompleteEventHandler m_ConnectCompleteDelegate;
        public _IServerEvents_SendEventHandler m_SendDelegate;
        public _IServerEvents_ReceiveEventHandler m_ReceiveDelegate;
        public _IServerEvents_CloseEventHandler m_CloseDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this sink; the provider passes it back to
        /// Unadvise to end just this sink's connection.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Called by the COM server; forwards to the subscriber only when this sink was created for
        /// a Connect subscription.
        /// </summary>
        public void Connect() {
            if(m_ConnectDelegate != null)
                m_ConnectDelegate();
        }

        public void ConnectComplete() {
            if(m_ConnectCompleteDelegate != null)
                m_ConnectCompleteDelegate();
        }

        /// <summary>
        /// The two int arguments go to the subscriber unchanged and in the order the server
        /// supplied them; Receive below works the same way.
        /// </summary>
        public void Send(int a, int b) {
            if(m_SendDelegate != null)
                m_SendDelegate(a, b);
        }

        public void Receive(int a, int b) {
            if(m_ReceiveDelegate != null)
                m_ReceiveDelegate(a, b);
        }

        public void Close() {
            if(m_CloseDelegate != null)
                m_CloseDelegate();
        }

        /// <summary>
        /// Internal, so only this assembly creates sinks; the provider fills in the cookie and one
        /// delegate right after construction.
        /// </summary>
        internal _IServerEvents_SinkHelper() {
            m_dwCookie = 0;
            m_ConnectDelegate = null;
            m_ConnectCompleteDelegate = null;
            m_SendDelegate = null;
            m_ReceiveDelegate = null;
            m_CloseDelegate = null;
        }
    }

    internal sealed partial class _IServerEvents_EventProvider : _IServerEvents_Event, IDisposable
    {
        /// <summary>
        /// The COM object given to the constructor; Init looks up the event connection point on it.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Sinks in subscription order. This is null before the first subscription and again after
        /// the last one is removed, and the remove accessors treat null as nothing to do.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Connection point for _IServerEvents; a null value means Init must run before the next
        /// Advise.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Runs lazily from an add accessor while the lock is held: on the first subscription, and
        /// again after a full unsubscribe has released the connection point.
        /// </summary>
        private void Init() {
            // The interface's GUID identifies which outgoing interface's connection point to
            // request from the container.
            Guid eventsGuid = typeof(_IServerEvents).GUID;
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out m_ConnectionPoint);
            m_aEventSinkHelpers = new ArrayList();
        }

        public event _IServerEvents_ConnectEventHandler Connect {
            add {
                // Locking on this object serializes every add and remove accessor of all five
                // events, so Init, Advise and list updates never interleave.
                lock(this) {
                    if(m_ConnectionPoint == null)
                        Init();
                    // A fresh sink is made per delegate. Subscribing the same delegate twice
                    // yields two sinks, two cookies and two calls per event.
                    _IServerEvents_SinkHelper sink = new _IServerEvents_SinkHelper();
                    // Advise registers the sink with the server and writes the returned cookie
                    // straight into the sink's field.
                    m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
                    // The delegate is kept on the sink rather than on the provider; this is how
                    // remove later finds which cookie to unadvise.
                    sink.m_ConnectDelegate = value;
                    m_aEventSinkHelpers.Add(sink);
                }
            }
            remove {
                lock(this) {
                    // Removing before any subscription, or after everything was unsubscribed,
                    // returns without error.
                    if(m_aEventSinkHelpers == null)
                        return;
                    // count is read before RemoveAt, so count <= 1 below means the sink being
                    // removed was the only one left in the list.
                    int count = m_aEventSinkHelpers.Count;
                    for(int i = 0; i < count; i++) {
                        var sink = (_IServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Delegate equality compares target and method. Sinks created for other
                        // events have a null Connect delegate and are skipped, and a value that
                        // matches nothing leaves all state unchanged.
                        if(sink.m_ConnectDelegate != null && sink.m_ConnectDelegate.Equals(value)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            // Example: with one Connect subscriber, count is 1, so after removing
                            // it the connection point is released and the list nulled; the next
                            // add of any event then calls Init again. With count 3, only the
                            // matched sink is removed.
                            if(count <= 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // Stops at the first match, which also keeps the loop from indexing
                            // past the shortened list. For a delegate added twice, each remove
                            // drops one sink.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same add and remove pattern as Connect, keyed on the sink's ConnectComplete delegate.
        /// All five events share one sink list and one connection point.
        /// </summary>
        public event _IServerEvents_ConnectCompleteEventHandler ConnectComplete {
            add {
                lock(this) {
                    if(m_ConnectionPoint == null)
                        Init();
                    _IServerEvents_SinkHelper sink = new _IServerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
                    sink.m_ConnectCompleteDelegate = value;
                    m_aEventSinkHelpers.Add(sink);
                }
            }
            remove {
                lock(this) {
                    if(m_aEventSinkHelpers == null)
                        return;
                    int count = m_aEventSinkHelpers.Count;
                    for(int i = 0; i < count; i++) {
                        var sink = (_IServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if(sink.m_ConnectCompleteDelegate != null && sink.m_ConnectCompleteDelegate.Equals(value)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if(count <= 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the Send delegate. Removing the last remaining sink of any event
        /// kind releases the shared connection point.
        /// </summary>
        public event _IServerEvents_SendEventHandler Send {
            add {
                lock(this) {
                    if(m_ConnectionPoint == null)
                        Init();
                    _IServerEvents_SinkHelper sink = new _IServerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
                    sink.m_SendDelegate = value;
                    m_aEventSinkHelpers.Add(sink);
                }
            }
            remove {
                lock(this) {
                    if(m_aEventSinkHelpers == null)
                        return;
                    int count = m_aEventSinkHelpers.Count;
                    for(int i = 0; i < count; i++) {
                        var sink = (_IServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if(sink.m_SendDelegate != null && sink.m_SendDelegate.Equals(value)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if(count <= 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the Receive delegate; its sinks are counted together with the
        /// other events' sinks.
        /// </summary>
        public event _IServerEvents_ReceiveEventHandler Receive {
            add {
                lock(this) {
                    if(m_ConnectionPoint == null)
                        Init();
                    _IServerEvents_SinkHelper sink = new _IServerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
                    sink.m_ReceiveDelegate = value;
                    m_aEventSinkHelpers.Add(sink);
                }
            }
            remove {
                lock(this) {
                    if(m_aEventSinkHelpers == null)
                        return;
                    int count = m_aEventSinkHelpers.Count;
                    for(int i = 0; i < count; i++) {
                        var sink = (_IServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if(sink.m_ReceiveDelegate != null && sink.m_ReceiveDelegate.Equals(value)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if(count <= 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern keyed on the Close delegate.
        /// </summary>
        public event _IServerEvents_CloseEventHandler Close {
            add {
                lock(this) {
                    if(m_ConnectionPoint == null)
                        Init();
                    _IServerEvents_SinkHelper sink = new _IServerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
                    sink.m_CloseDelegate = value;
                    m_aEventSinkHelpers.Add(sink);
                }
            }
            remove {
                lock(this) {
                    if(m_aEventSinkHelpers == null)
                        return;
                    int count = m_aEventSinkHelpers.Count;
                    for(int i = 0; i < count; i++) {
                        var sink = (_IServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if(sink.m_CloseDelegate != null && sink.m_CloseDelegate.Equals(value)) {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if(count <= 1) {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RHS must implement IConnectionPointContainer, or the cast throws InvalidCastException.
        /// No connection point is fetched until the first subscription.
        /// </summary>
        public _IServerEvents_EventProvider(object RHS) {
            m_ConnectionPointContainer = (IConnectionPointContainer)RHS;
        }

        /// <summary>
        /// Calls Finalize for cleanup, then GC.SuppressFinalize so the garbage collector does not
        /// run the finalizer again for this object.
        /// </summary>
        public void Dispose() {
            Finalize();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// ComImport with a class GUID: constructing BrowserClass makes the runtime create the COM
    /// object with that CLSID, and its extern methods are forwarded to that object instead of
    /// having managed bodies.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None)]
    [Guid("42AB49CF-4F0C-11D3-BF99-000086139E6F")]
    public class BrowserClass : IBrowser, Browser {
        /// <summary>
        /// Strings are marshaled as BSTRs. The DispId values match those on IBrowser, so the class
        /// and the interface address the same members.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public extern virtual int NavigateTo(
            [In, MarshalAs(UnmanagedType.BStr)] string URL,
            [In, MarshalAs(UnmanagedType.BStr)] string PostData,
            [In, MarshalAs(UnmanagedType.BStr)] string HeaderData);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        public extern virtual int View([In] int itemType, [In] int itemHandle);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        public extern virtual int ViewProps([In] int itemType, [In] int itemHandle);
        /// <summary>
        /// The Server argument is marshaled as a COM interface pointer rather than as IDispatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        public extern virtual int Init([MarshalAs(UnmanagedType.Interface)] Server pServer);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        public extern virtual int ViewDSObject([In, MarshalAs(UnmanagedType.IDispatch)] object ItemObject);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        public extern virtual int ViewDSObjectProps([In, MarshalAs(UnmanagedType.IDispatch)] object ItemObject);
        /// <summary>
        /// An object marshaled with UnmanagedType.Struct travels as a VARIANT, passed here by
        /// reference; Optional lets callers through COM omit it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        public extern virtual int UpdateCookie([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Params);
    }

    /// <summary>
    /// Dual interface: it can be called through the vtable in declaration order or through
    /// IDispatch by the DispIds shown. Neither the order nor the IDs can change without breaking
    /// the binding to the COM object.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComImport]
    [Guid("D2A7AF80-4F27-11D3-BF99-000086139E6F")]
    public interface IBrowser {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        int NavigateTo([In, MarshalAs(UnmanagedType.BStr)] string URL, [In, MarshalAs(UnmanagedType.BStr)] string PostData, [In, MarshalAs(UnmanagedType.BStr)] string HeaderData);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        int View([In] int itemType, [In] int itemHandle);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        int ViewProps([In] int itemType, [In] int itemHandle);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        int Init([MarshalAs(UnmanagedType.Interface)] Server pServer);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        int ViewDSObject([In, MarshalAs(UnmanagedType.IDispatch)] object ItemObject);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        int ViewDSObjectProps([MarshalAs(UnmanagedType.IDispatch), In] object ItemObject);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        int UpdateCookie([Optional, In, MarshalAs(UnmanagedType.Struct)] ref object Params);
    }

    /// <summary>
    /// COM class with the given CLSID exposing ICheckinServiceManager; its extern methods are
    /// forwarded to the COM object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("681410C3-3731-4330-B622-88EA040DD186"), ComImport]
    public class DSCheckinServiceManagerClass : ICheckinServiceManager, DSCheckinServiceManager {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public extern virtual object OpenUIService([In, MarshalAs(UnmanagedType.BStr)] string TaskId, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object ServiceId);
        /// <summary>
        /// TaskId is marshaled as a BSTR, and both optional parameters are VARIANTs passed by
        /// reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public extern virtual bool IsCheckinFormRequired([In, MarshalAs(UnmanagedType.BStr)] string TaskId, [Optional, In, MarshalAs(UnmanagedType.Struct)] ref object ItemsToCheckIn, [MarshalAs(UnmanagedType.Struct), In, Optional] ref object ICFRFlags);
    }

    /// <summary>
    /// Dual interface like IBrowser, so member order and DispIds are part of its binary contract.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComImport]
    [Guid("34B49CF5-6636-4BDA-A226-E7F9EB8F0F4E")]
    public interface ICheckinServiceManager {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object OpenUIService([MarshalAs(UnmanagedType.BStr), In] string TaskId, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object ServiceId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        bool IsCheckinFormRequired([In, MarshalAs(UnmanagedType.BStr)] string TaskId, [MarshalAs(UnmanagedType.Struct), In, Optional] ref object ItemsToCheckIn, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object ICFRFlags);
    }

    /// <summary>
    /// The DispIds are not contiguous (5, 6, 7, 10, 12 to 15). They must stay as declared, because
    /// dispatch callers reach each member by these numbers.
    /// </summary>
    [Guid("59896A41-17F2-11D5-BC0E-000086139E6F"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComImport]
    public interface IPropCollection
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CustomProp Add([MarshalAs(UnmanagedType.BStr), In] string ID);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void Remove([In, MarshalAs(UnmanagedType.BStr)] string ID);
        /// <summary>
        /// Returns a CustomProp interface and also writes an int through Result; both values come
        /// from the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CustomProp Next(out int Result);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        int Reset();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        int Load();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        int Save();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        int Close();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CustomProp Find([In, MarshalAs(UnmanagedType.BStr)] string ID);
    }

    /// <summary>
    /// Each name is pinned to an explicit integer from 0 to 29, so the numbers stay fixed if
    /// members are reordered or inserted.
    /// </summary>
    public enum DSCONNECTIONPARAMID {
        DSCONNECTIONPARAMID_WWWAUTHMETHOD = 0,
        DSCONNECTIONPARAMID_WWWAUTH = 1,
        DSCONNECTIONPARAMID_PROXYAUTHMETHOD = 2,
        DSCONNECTIONPARAMID_PROXYAUTH = 3,
        DSCONNECTIONPARAMID_USEPROXY = 4,
        DSCONNECTIONPARAMID_USEXML = 5,
        DSCONNECTIONPARAMID_SECUREHTTP = 6,
        DSCONNECTIONPARAMID_AUTOLOGON = 7,
        DSCONNECTIONPARAMID_DISCONNECTED = 8,
        DSCONNECTIONPARAMID_LOGGEDOUT = 9,
        DSCONNECTIONPARAMID_READONLY = 10,
        DSCONNECTIONPARAMID_FORCELOGOUT = 11,
        DSCONNECTIONPARAMID_MAP_INDEX = 12,
        DSCONNECTIONPARAMID_MAP_PEER = 13,
        DSCONNECTIONPARAMID_MAP_GUEST = 14,
        DSCONNECTIONPARAMID_MAP_LOCKED = 15,
        DSCONNECTIONPARAMID_MAP_ORPHANED = 16,
        DSCONNECTIONPARAMID_MAP_LOGONCOUNT = 17,
        DSCONNECTIONPARAMID_NSX_MAXMAPS = 18,
        DSCONNECTIONPARAMID_NSX_LOGONMODE = 19,
        DSCONNECTIONPARAMID_NSX_QUERIEDITEM = 20,
        DSCONNECTIONPARAMID_NSX_HASDSXINFO = 21,
        DSCONNECTIONPARAMID_NSX_RESERVED = 22,
        DSCONNECTIONPARAMID_SESSIONLIFETIME = 23,
        DSCONNECTIONPARAMID_LASTLOGONTIME = 24,
        DSCONNECTIONPARAMID_MAPDATAVERSION = 25,
        DSCONNECTIONPARAMID_NSX_SAVEWEBLOGON = 26,
        DSCONNECTIONPARAMID_CUSTOMLOGINMETHOD = 27,
        DSCONNECTIONPARAMID_TASKCONTROLFLAGS = 28,
        DSCONNECTIONPARAMID_EXTENDEDPERMS = 29,
    }
}
