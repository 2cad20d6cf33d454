// Does the COM runtime's part for DSServerMap's events: finds the event provider through the
// [ComEventInterface] attribute, creates it over the server (here its stand-in), subscribes a
// handler to each event, has the server fire them, and disposes the provider.
using System;
using System.Runtime.InteropServices;
using DSServerMap;
using DSServerMapServer;

class Program
{
    static void Main()
    {
        ServerStub server = new ServerStub();
        ComEventInterfaceAttribute attr = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(
            typeof(_IServerEvents_Event), typeof(ComEventInterfaceAttribute));
        _IServerEvents_Event events = (_IServerEvents_Event)Activator.CreateInstance(attr.EventProvider, server);

        events.Connect += () => Console.WriteLine("Connect");
        events.ConnectComplete += () => Console.WriteLine("ConnectComplete");
        events.Send += (a, b) => Console.WriteLine("Send({0}, {1})", a, b);
        events.Receive += (a, b) => Console.WriteLine("Receive({0}, {1})", a, b);
        events.Close += () => Console.WriteLine("Close");

        server.FireConnect();
        server.FireConnectComplete();
        server.FireSend(1, 512);
        server.FireReceive(2, 1024);
        server.FireClose();

        ((IDisposable)events).Dispose();
        Console.WriteLine("Disposed; sinks still advised: {0}", server.Cookies.Count);
    }
}
