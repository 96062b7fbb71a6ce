/*
 * Measures UDP round-trip time to a set of endpoints and reports the fastest. start opens one
 * UDPConnector per endpoint, keyed by "ip:port". update, called once per frame, polls every
 * connector, sends a timestamped ping to each every pingInterval seconds and, after the test time,
 * hands the endpoint with the lowest average to the callback. Replies are matched to their
 * endpoint by the key they echo back. All state is static, so starting again ends the previous
 * test.
 */
using System;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;

public class UDPPinger
{    
    public class UDPPing
    {
        public string ip = "";
        public int port;
        public ArrayList pings;
        public UDPConnector con;
        public UDPPing(IOService io)
        {
            pings = new ArrayList();
            con = new UDPConnector();
            con.ioService = io;
        }

        public float ping
        {
            get
            {
                if (pings.Count <= 0)
                {
                    // 20000 is returned when no reply has arrived, so unanswered endpoints rank
                    // behind those with lower averages.
                    return 20000;
                }
                float p = 0.0f;
                foreach (float f in pings)
                {
                    p += f;
                }
                return p / pings.Count;
            }
        }

        public string address
        {
            get
            {
                return ip + ":" + port;
            }
        }

        public void connect()
        {
            con.start( ip, port);
        }
    }

    private static Dictionary<string, UDPPing> mConns = new Dictionary<string, UDPPing>();
    private static Action<UDPPing> mCallback = null;
    private static bool mStarted = false;
    private static float mTestTime = 3;
    private static float mTestTimer = 0;
    private static float mPingTimer = 0;
    public static float pingInterval = 0.200f;
    public static ArrayList data
    {
        get
        {
            ArrayList ret = new ArrayList();
            foreach (KeyValuePair<string, UDPPing> kp in mConns)
            {
                // Each entry reads "ip:port:average", with the average to three decimals.
                ret.Add(kp.Value.address + ":" + kp.Value.ping.ToString("f3"));
            }
            return ret;
        }
    }

    public static float ping(string key)
    {
        UDPPing up = null;
        if (mConns.TryGetValue(key, out up))
        {
            return up.ping;
        }
        return 20000;
    }

    public static IOService ioService = null;

    public static void start(IPEndPoint[] ips, Action<UDPPing> cb, float costTime)
    {
        if (mStarted)
        {
            // Stopping first reports the previous run's best endpoint to its own callback before
            // the new callback replaces it.
            stop();
        }
        mStarted = true;
        mTestTimer = 0;
        // Setting the ping timer to the interval makes the first update send a ping at once.
        mPingTimer = pingInterval;
        mTestTime = costTime;
        mCallback = cb;
        mConns.Clear();
        foreach (IPEndPoint ip in ips)
        {
            UDPPing up = new UDPPing(ioService);
            up.ip = ip.Address.ToString();
            up.port = ip.Port;
            up.con.onReadPacket += onReadPacket;
            up.con.start( up.ip, up.port);
            mConns[up.address] = up;
        }
    }

    public static void start(IPAddress[] ips, int port, Action<UDPPing> cb, float costTime)
    {
        IPEndPoint[] ipps = new IPEndPoint[ips.Length];
        for (int i = 0; i < ips.Length; ++i)
        {
            ipps[i] = new IPEndPoint(ips[i], port);
        }
        start(ipps, cb, costTime);
    }

    public static void start(IPAddress[] ips, int port, Action<UDPPing> cb)
    {
        start(ips, port, cb, 3);
    }

    public static void start(string[] ips)
    {
        start(ips, null, 3);
    }

    public static void start(string[] ips, int port, Action<UDPPing> cb, float costTime)
    {
        IPEndPoint[] ipps = new IPEndPoint[ips.Length];
        for (int i = 0; i < ips.Length; ++i)
        {
            ipps[i] = new IPEndPoint(IPAddress.Parse(ips[i]), port);
        }
        start(ipps, cb, costTime);
    }
    public static void start(string[] ips, Action<UDPPing> cb, float costTime)
    {
        IPEndPoint[] ipps = new IPEndPoint[ips.Length];
        for (int i = 0; i < ips.Length; ++i)
        {
            // Each entry must be "ip:port"; empty pieces are dropped before indexing.
            string[] ip_port = ips[i].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            ipps[i] = new IPEndPoint(IPAddress.Parse(ip_port[0]), int.Parse(ip_port[1]));
        }
        start(ipps, cb, costTime);
    }

    /// <summary>
    /// Resolves the name asynchronously; the DNS callback is posted to ioService, so the probe
    /// starts on the thread that polls it (the main thread).
    /// </summary>
    public static void start(string host, int port, Action<UDPPing> cb, float costTime)
    {
        mCallback = cb;
        mTestTime = costTime;
        Dns.BeginGetHostAddresses(host, ar => ioService.post(new Job(() => _ipAddressGot(ar))), port);
    }

    private static void _ipAddressGot(IAsyncResult ar)
    {
        try
        {
            IPAddress[] addresses = Dns.EndGetHostAddresses(ar);
            int port = (int)(ar.AsyncState);
            start(addresses, port, mCallback, mTestTime);
        }
        catch
        {
            if (mCallback != null)
            {
                // A lookup failure reports null to the callback instead of starting a test.
                mCallback(null);
            }
        }

    }

    private static void stop()
    {
        if (!mStarted)
        {
            return;
        }
        UDPPing min = null;
        foreach (KeyValuePair<string, UDPPing> up in mConns)
        {
            up.Value.con.stop();
            // Keeps the lowest average; the comparison is strict, so on a tie the entry seen first
            // stays.
            if (min == null) { min = up.Value; }
            else if (min.ping > up.Value.ping)
            {
                min = up.Value;
            }
        }
        if (mCallback != null) { mCallback(min); }
        mStarted = false;
        mTestTimer = 0;
        mPingTimer = 0;
        // Restores the default three-second test time and clears the callback, so a later run
        // needs its own.
        mTestTime = 3;
        mCallback = null;
    }

    public static void clear()
    {
        // Closes the connectors without calling the callback, unlike stop.
        foreach (UDPPing up in mConns.Values)
        {
            up.con.stop();
        }
        mConns.Clear();
        mStarted = false;
    }

    public static void update()
    {
        if (!mStarted || mConns.Count == 0)
        {
            return;
        }
        foreach (KeyValuePair<string, UDPPing> up in mConns)
        {
            up.Value.con.loop();
        }
        // Timers advance by Unity's frame time, so pingInterval and the test time are in seconds.
        mPingTimer += Time.deltaTime;
        if (mPingTimer >= pingInterval)
        {
            mPingTimer = 0;
            sendPingPacket();
        }
        mTestTimer += Time.deltaTime;
        if (mTestTimer >= mTestTime)
        {
            stop();
        }
    }

    private static void sendPingPacket()
    {
        foreach (KeyValuePair<string, UDPPing> up in mConns)
        {
            if (up.Value.con.online)
            {
                // Body: command USER_PING, the key as a string, then the send time, which the reply
                // must echo.
                Packet pkt = new Packet();
                pkt.writeInt32((int)NetCode.CMD_SEND.USER_PING);
                pkt.writeString(up.Key);
                pkt.writeBinary(BitConverter.GetBytes(DateTime.Now.ToBinary()));
                up.Value.con.send(pkt, up.Value.ip, up.Value.port);
            }
        }
    }

    private static void onReadPacket(Packet pkt)
    {
        int nLength = pkt.readInt32();
        NetCode.CMD_RECV cmd = (NetCode.CMD_RECV)(pkt.readInt32());
        // The third int, after length and command, must be zero or the reply is dropped.
        if (pkt.readInt32() != 0)
        {
            return;
        }
        if (mConns.Count < 1)
        {
            return;
        }
        if (cmd == NetCode.CMD_RECV.USER_PING)
        {
            string ip_port = pkt.readString();
            UDPPing up = null;
            if (!mConns.TryGetValue(ip_port, out up))
            {
                return;
            }
            TimeSpan ts = DateTime.Now - DateTime.FromBinary(pkt.readInt64());
            // Halving the round trip gives the one-way sample; a reply 30 ms after sending adds 15
            // to pings.
            float spg = (float)ts.TotalMilliseconds * 0.5f;
            up.pings.Add(spg);
        }
    }
}
