/*
 * Checks the packet link over the player Bluetooth handler: packets sent through PacketManager
 * reach BluetoothHandlerPlayer.Instance.OnReceive some time later, and the same PacketManager
 * decodes them into a header, data and packet ID. Each test first starts a session, then advances
 * simulated time with Session.Run waits, because delivery happens only as time passes. The clock
 * test runs two NetworkClock instances on one shared manager, and the swipe test sends
 * InputManager touch handling over the same link.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;

public class BluetoothTests
{
    [Fact]
    public void APacketSentComesBackThroughTheHandlerWithItsHeaderAndData()
    {
        Session.Start();
        var packets = new PacketManager();
        var received = new List<PacketManager.WrappedPacket>();
        // Every raw message is decoded by the same manager that sent it, so received keeps the
        // packets in arrival order.
        BluetoothHandlerPlayer.Instance.OnReceive = message => received.Add(packets.DecodePacket(message));

        packets.SendPacket("hello", "{\"level\":3}");
        // This packet has no data argument, and its packet ID is checked below.
        packets.SendPacket("bye");
        Session.Run("wait 0.05");
        // Nothing has arrived after 0.05 s, so sending does not deliver at once; by 0.15 s in
        // total both packets are in.
        Assert.Empty(received);
        Session.Run("wait 0.1");

        Assert.Equal(new[] { "hello", "bye" }, received.ConvertAll(p => p.header));
        Assert.Equal("{\"level\":3}", received[0].data);
        // The second packet sent on this manager carries packet ID 1.0.
        Assert.Equal(1.0, received[1].packetID);

        // DrawDebug writes its lines into EngineLoop.GuiText; the last assertion requires some
        // "{}" text to be drawn above the hello packet's level data.
        packets.DrawDebug();
        string shown = string.Join("\n", EngineLoop.GuiText);
        Assert.Contains("\"level\":3", shown);
        Assert.True(shown.IndexOf("{}") < shown.IndexOf("\"level\""));
    }

    [Fact]
    public void SyncClockCompletesOnBothSidesAndTheSecondPlayerTakesTheRoundTripOffset()
    {
        Session.Start();
        var packets = new PacketManager();
        var clock = new NetworkClock(packets);
        bool done = false;

        // With argument 1 the callback runs within 0.2 s with no other packet sent, and ServerTime
        // ends up 0.04 to 0.06 s behind realtimeSinceStartup, which is the offset the test name
        // calls the round trip.
        clock.SyncClock(() => done = true, 1);
        Session.Run("wait 0.2");
        Assert.True(done);
        Assert.InRange(Time.realtimeSinceStartup - clock.ServerTime, 0.04f, 0.06f);

        var host = new NetworkClock(packets);
        bool hostDone = false;
        // With argument 0 this clock shares the first clock's manager and completes only after the
        // "done" packet below is sent.
        host.SyncClock(() => hostDone = true, 0);
        packets.SendPacket("done");
        Session.Run("wait 0.2");
        Assert.True(hostDone);
    }

    [Fact]
    public void ASwipeMirroredAsAPacketUnserializesIntoTheSameSwipeAndThrowsOnThePlayer()
    {
        // The extra life keeps the player alive, and Calm is called before any input is sent.
        Session.StartLevel("Story 1", extraLife: 100f);
        Session.Run("wait 3.5");
        Session.Calm();
        var packets = new PacketManager();
        var input = new InputManager(packets);
        Vector3 seenDelta = Vector3.zero;
        InputManager.SwipeInfo mirrored = null;
        BluetoothHandlerPlayer.Instance.OnReceive = message =>
        {
            var packet = packets.DecodePacket(message);
            // Only OnSwipe packets are kept; their JSON data is read into the SwipeInfo packet
            // shape and rebuilt into a SwipeInfo.
            if (packet.header == "OnSwipe") mirrored = InputManager.SwipeInfo.Unserialize(JsonMapper.ToObject<InputManager.SwipeInfo.Packet>(packet.data));
        };

        // A press at (480, 100) and a release at (480, 400). For each frame the touch is injected,
        // input is polled, and then the engine steps, in that order.
        foreach (var touch in new[] { new { x = 480f, y = 100f, phase = TouchPhase.Began }, new { x = 480f, y = 400f, phase = TouchPhase.Ended } })
        {
            EngineLoop.Touch(new Vector2(touch.x, touch.y), touch.phase);
            input.UpdateTouchControls(s => seenDelta = s.delta, t => { });
            EngineLoop.Step();
        }
        Session.Run("wait 0.2");

        // The mirrored swipe holds screen-normalized values: its delta matches the normalized
        // local delta, and its start matches the normalized press point.
        Assert.Equal(GameUtil.ScreenNormalizeVector(seenDelta), mirrored.delta);
        Assert.Equal(GameUtil.ScreenNormalizeVector(new Vector3(480f, 100f)), mirrored.start);
        int thrown = GameplayEventRecorder.Instance[GameplayEventRecorder.EventType.FireShuriken];
        // Expanding the mirrored points back to screen space and queuing them on the local player
        // must fire exactly one more shuriken.
        Session.Manager.Player.QueueSwipe(GameUtil.ScreenExpandVector(mirrored.start), GameUtil.ScreenExpandVector(mirrored.end));
        Session.Run("wait 0.1");
        Assert.Equal(thrown + 1, GameplayEventRecorder.Instance[GameplayEventRecorder.EventType.FireShuriken]);
    }
}
