/*
 * Runs a TCPConnecter against a loopback TcpListener on a free port, with the test playing the
 * server on the accepted socket. The connect callback arrives only after io.poll(). Received
 * packets arrive only while conn.loop() is pumped. Each packet starts with a length slot that
 * counts its own four bytes. A ping echo (command 4609) is held back from onReadPacketEvent. The
 * second test also checks when IOService runs posted jobs across stop() and poll().
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// TCPConnecter and Packet over a loopback socket: the framing, a stopped connect, a lost connection; and the
// IOService the callbacks are posted to.
public class PacketFramingTests
{
    /// <summary>
    /// Builds a server frame the way the client expects it: command, error code, body, then
    /// buildHeader fills the leading length slot. The returned bytes include that slot.
    /// </summary>
    static byte[] frame(int cmd, int err, Action<Packet> body)
    {
        Packet p = new Packet();
        p.writeInt32(cmd);
        p.writeInt32(err);
        body(p);
        p.buildHeader();
        return p.bytes();
    }

    /// <summary>
    /// Polls with step every millisecond and fails the test after ten seconds.
    /// </summary>
    static void waitFor(Func<bool> done, Action step)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            step();
            Thread.Sleep(1);
        }
    }

    [Fact]
    public void PacketsCrossTheSocketWhole_SplitOrJoined_AndThePingEchoIsKeptBack()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Port 0 lets the OS choose a free port, which is read back from the endpoint.
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        IOService io = new IOService();
        TCPConnecter conn = new TCPConnecter(io);
        List<Packet> got = new List<Packet>();
        bool connected = false;
        conn.onConnectOKEvent = () => connected = true;
        conn.onReadPacketEvent = p => got.Add(p);
        conn.connect("127.0.0.1", port);
        using TcpClient server = listener.AcceptTcpClient();
        NetworkStream s = server.GetStream();
        // The connect-OK callback is posted to the IOService, so connected only turns true once
        // poll runs it.
        waitFor(() => connected, () => io.poll());
        Assert.True(conn.connected);

        // Client to server: the length slot counts the header itself.
        Packet req = new Packet();
        req.writeInt32(1234);
        req.writeString("tank");
        conn.send(req);
        byte[] head = new byte[4];
        Assert.Equal(4, s.Read(head, 0, 4));
        int len = BitConverter.ToInt32(head, 0);
        // 13 bytes: the 4-byte length slot, the 4-byte int and five bytes for "tank".
        Assert.Equal(4 + 4 + 5, len);
        byte[] rest = new byte[len - 4];
        int n = 0;
        while (n < rest.Length) n += s.Read(rest, n, rest.Length - n);
        Packet back = new Packet(rest, 0, rest.Length);
        Assert.Equal(1234, back.readInt32());
        Assert.Equal("tank", back.readString());

        // Server to client: two packets and a ping echo in one write, then one packet in two halves.
        byte[] a = frame(7, 0, p => p.writeInt32(99));
        byte[] ping = frame(4609, 0, p => p.writeInt64(DateTime.Now.ToBinary()));
        byte[] b = frame(8, 3, p => p.writeString("second"));
        byte[] c = frame(9, 0, p => { p.writeFloat(1.5f); p.writeInt8(-2); });
        List<byte> joined = new List<byte>();
        joined.AddRange(a); joined.AddRange(ping); joined.AddRange(b);
        s.Write(joined.ToArray(), 0, joined.Count);
        // Three frames were written, but only two reach the callback because the ping echo is kept
        // back.
        waitFor(() => got.Count == 2, () => conn.loop());
        // Five bytes cover the length slot and one more byte, so the frame is incomplete and must
        // be buffered, not delivered.
        s.Write(c, 0, 5);
        s.Flush();
        Thread.Sleep(50);
        conn.loop();
        Assert.Equal(2, got.Count);
        s.Write(c, 5, c.Length - 5);
        waitFor(() => got.Count == 3, () => conn.loop());

        // A received packet's reads begin at its length slot, so the first value is the whole
        // frame size.
        Assert.Equal(a.Length, got[0].readInt32());
        Assert.Equal(7, got[0].readInt32());
        Assert.Equal(0, got[0].readInt32());
        Assert.Equal(99, got[0].readInt32());
        // Skips the length slot.
        got[1].readInt32();
        Assert.Equal(8, got[1].readInt32());
        Assert.Equal(3, got[1].readInt32());
        Assert.Equal("second", got[1].readString());
        got[2].readInt32();
        Assert.Equal(9, got[2].readInt32());
        // Skips the error code.
        got[2].readInt32();
        Assert.Equal(1.5f, got[2].readFloat());
        Assert.Equal(-2, got[2].readInt8());

        conn.disconnect();
        Assert.False(conn.connected);
        listener.Stop();
    }

    [Fact]
    public void AFailedPingReportsTheLoss_AStoppedConnectReportsNothing_AndStopRunsEachJobOnce()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        IOService io = new IOService();
        TCPConnecter conn = new TCPConnecter(io);
        bool connected = false, lost = false;
        conn.onConnectOKEvent = () => connected = true;
        conn.onConnectLostEvent = () => lost = true;
        conn.connect("127.0.0.1", port);
        TcpClient server = listener.AcceptTcpClient();
        waitFor(() => connected, () => io.poll());

        // The server resets the connection while the game is away; the next ping's write fails.
        server.Client.LingerState = new LingerOption(true, 0);
        // A zero linger makes Close reset the connection rather than shut it down gracefully.
        server.Close();
        // The wait lets the next ping come due, so loop's ping write hits the reset socket.
        Thread.Sleep(2100);
        conn.loop();
        Assert.True(lost);
        Assert.False(conn.connected);

        // A connect stopped at once reports nothing.
        connected = false;
        conn.connect("127.0.0.1", port);
        conn.stopConnecting();
        Thread.Sleep(200);
        io.poll();
        Assert.False(connected);
        listener.Stop();

        // stop runs each queued job once; a job it runs may post, and a later poll runs just that one.
        int runs = 0;
        io.post(new Job(() => { runs++; io.post(new Job(() => runs += 10)); }));
        io.stop();
        io.poll();
        // stop ran the queued job once (1), and the job that job posted ran on the following poll
        // (+10).
        Assert.Equal(11, runs);
    }
}
