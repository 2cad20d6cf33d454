/*
 * Tests for the COM event provider of the server's source interface. The provider is built from
 * the event interface's attribute, handlers are added through its events, and ServerStub acts as
 * the connection point, holding one cookie per advised sink and firing events into them. The tests
 * check that each event reaches only its own handlers, that removing a handler unadvises just its
 * sink, and that Dispose unadvises every sink.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DSServerMap;
using DSServerMapServer;
using Xunit;

public class EventProviderTests
{
    // Creates the provider the way the COM runtime does: from the [ComEventInterface] attribute.
    private static _IServerEvents_Event CreateProvider(ServerStub server)
    {
        // The attribute names both the source interface and the provider type, and the provider is
        // constructed with the server as its only argument.
        var attr = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_IServerEvents_Event), typeof(ComEventInterfaceAttribute));
        Assert.Equal(typeof(_IServerEvents), attr.SourceInterface);
        return (_IServerEvents_Event)Activator.CreateInstance(attr.EventProvider, server);
    }

    [Fact]
    public void EachEventReachesOnlyItsOwnHandlers()
    {
        var server = new ServerStub();
        var events = CreateProvider(server);
        var seen = new List<string>();
        events.Connect += () => seen.Add("Connect");
        events.ConnectComplete += () => seen.Add("ConnectComplete");
        events.Send += (a, b) => seen.Add("Send " + a + " " + b);
        events.Receive += (a, b) => seen.Add("Receive " + a + " " + b);
        events.Close += () => seen.Add("Close");

        server.FireSend(3, 40);
        Assert.Equal(new[] { "Send 3 40" }, seen);
        seen.Clear();
        server.FireConnect();
        server.FireConnectComplete();
        server.FireReceive(5, 60);
        server.FireClose();
        Assert.Equal(new[] { "Connect", "ConnectComplete", "Receive 5 60", "Close" }, seen);
    }

    [Fact]
    public void RemovingAHandlerUnadvisesOnlyItsSink()
    {
        var server = new ServerStub();
        var events = CreateProvider(server);
        int first = 0, second = 0, closes = 0;
        _IServerEvents_SendEventHandler h1 = (a, b) => first++;
        _IServerEvents_SendEventHandler h2 = (a, b) => second++;
        events.Send += h1;
        events.Send += h2;
        events.Close += () => closes++;
        // Each added handler gets its own sink, so two Send handlers and one Close handler give
        // three cookies.
        Assert.Equal(3, server.Cookies.Count);

        // Removing h1 drops only its cookie, so h2 and the Close handler still fire once each.
        events.Send -= h1;
        Assert.Equal(2, server.Cookies.Count);
        server.FireSend(1, 2);
        server.FireClose();
        Assert.Equal(0, first);
        Assert.Equal(1, second);
        Assert.Equal(1, closes);

        // A handler that was never added changes nothing.
        events.Send -= h1;
        Assert.Equal(2, server.Cookies.Count);
    }

    [Fact]
    public void DisposeUnadvisesEverySinkWithoutThrowing()
    {
        var server = new ServerStub();
        var events = CreateProvider(server);
        int calls = 0;
        events.Connect += () => calls++;
        events.Receive += (a, b) => calls++;
        events.Close += () => calls++;

        ((IDisposable)events).Dispose();

        // Dispose leaves no cookies, so events fired afterwards reach no handler.
        Assert.Empty(server.Cookies);
        server.FireConnect();
        server.FireClose();
        Assert.Equal(0, calls);
    }
}
