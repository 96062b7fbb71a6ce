/*
 * Wraps a UdpClient that sends length-prefixed Packets and, when loop is polled, receives one
 * datagram at a time into onReadPacket. The start overloads bind a local port, set a default
 * remote endpoint used by send(Packet), or both. UDPPacket pairs a packet with a client endpoint
 * so send(UDPPacket) can send it there.
 */
using System;
using System.Net;
using System.Net.Sockets;

public class UDPPacket
{
    public IPEndPoint client;
    public UDPConnector con;
    public Packet pkt;
    public UDPPacket(IPEndPoint ip, UDPConnector c, Packet p)
    {
        client = ip;
        con = c;
        pkt = p;
    }
}


/////////// UDP
public class UDPConnector
{
    public Action<Packet> onReadPacket;
    public IOService ioService;

    UdpClient mServer = null;
    IPEndPoint mSender = null;
    public UDPConnector()
    {

    }

    public bool online
    {
        // True between a start call and stop.
        get { return mServer != null ? true : false ; }
    }

    public void start(int myPort)
    {
        mSender = new IPEndPoint(IPAddress.Any, myPort);
        mServer = new UdpClient(mSender);
    }

    public void start(string ip,int port)
    {
        mSender = new IPEndPoint(IPAddress.Parse(ip), port);
        mServer = new UdpClient();
    }

    public void start(int myPort, string ip, int port)
    {
        mSender = new IPEndPoint(IPAddress.Parse(ip), port);
        mServer = new UdpClient(new IPEndPoint(IPAddress.Any, myPort));
    }

    public void stop()
    {
        if (mServer == null)
        {
            return;
        }
        mServer.Close();
        mServer = null;
    }

    public void loop()
    {
        if (mServer == null) return;
        // Poll waits at most 500 microseconds, so loop can be called every frame without blocking.
        if (mServer.Client.Poll(500, SelectMode.SelectRead))
        {
            recv();
        }
    }

    public void send(Packet pkt)
    {
        send(pkt, mSender);
    }

    public void send(UDPPacket pkt)
    {
        send(pkt.pkt, pkt.client);
    }

    public void send(Packet pkt, string ip, int port)
    {
        send(pkt, new IPEndPoint(IPAddress.Parse(ip), port));
    }

    public void send(Packet pkt, IPEndPoint point)
    {
        pkt.buildHeader();
        mServer.Send(pkt.bytes(), pkt.pos(), point);        
    }

    private void recv()
    {
        IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
        byte[] buffer;
        try
        {
            buffer = mServer.Receive(ref sender);
        }
        catch (SocketException)
        {
            return;
        }
        if (buffer == null || buffer.Length < 4)
        {
            return;
        }
        int nLength = BitConverter.ToInt32(buffer, 0);
        // The length field must fit within the datagram. Bytes beyond it are dropped, and short or
        // malformed datagrams are ignored without notice.
        if (nLength < 4 || nLength > buffer.Length)
        {
            return;
        }
        // Runs on the thread that called loop.
        onReadPacket(new Packet(buffer, 0, nLength));
    }
}
