/*
 * Keeps one TCP connection open. A background thread performs only the blocking connect, and a
 * loop method, called repeatedly by the owner, sends heartbeats and reads data. The connect result
 * is posted to the IOService, so onConnectOKEvent or onConnectFailedEvent fire where that service
 * is polled. loop splits the byte stream into length-prefixed packets and turns heartbeat echoes
 * into a running ping estimate. A lost connection raises onConnectLostEvent and resets all state.
 */
using System;
using UnityEngine;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;



public class TCPConnecter
{
	private const int buffSize = 8192; 

    private TcpClient mConnecter;

    public int loopInterval = 1;
    private byte[]  mReadBuffer = new byte[buffSize];
    /// <summary>
    /// Fixed 16-byte heartbeat: bytes 0-3 hold the length 16, bytes 4-7 the heartbeat command, and
    /// bytes 8-15 the send time, which is written before each send.
    /// </summary>
    private byte[] mPingBuffer = new byte[16];

    private string  mIPAddress = string.Empty;

    public System.Action onConnectOKEvent;
    public System.Action onConnectLostEvent;
    public System.Action onConnectFailedEvent;
    public System.Action<Packet> onReadPacketEvent;

    private int mPort;
    private bool mStopped = true;
    private bool mConnected;
    private bool mStartConnect;
    private double mPing;
    private double mTotalPing;
    private long    mPingCount = 1;
    private DateTime mLastPingTime;
    private List<byte> mRecvBuffer = new List<byte>(buffSize);

    private Thread mWorkThread;
    private IOService mMainThread;
    public TCPConnecter(IOService mainLoop)
    {
        mMainThread = mainLoop; 
        mWorkThread = new Thread(_work_loop_);
        mWorkThread.IsBackground = true;
        mWorkThread.Start();
        System.Buffer.BlockCopy(BitConverter.GetBytes((int)NetCode.CMD_SEND.USER_HEART_BEAT), 0, mPingBuffer, 4, 4);
        // sizeof(int) << 2 is 4 * 4 = 16, the full heartbeat length.
        System.Buffer.BlockCopy(BitConverter.GetBytes(sizeof(int) << 2), 0, mPingBuffer, 0, 4);
    }

    private void resetAll()
    {
        mPingCount = 1;
        mTotalPing = 0;
        mLastPingTime = DateTime.Now;
        mIPAddress = string.Empty;
        mPort = 0;
        mConnected = false;
        if (mConnecter != null) mConnecter.Close();
        mConnecter = null;
        mStartConnect = false;
        mRecvBuffer.Clear();
    }

    public bool connected
    {
        get
        {
            return mConnected;
        }
    }

    public string ipAddress
    {
        get
        {
            return mIPAddress + ":" + mPort;
        }
    }

    public string ip
    {
        get
        {
            return mIPAddress;
        }
    }

    public int port
    {
        get
        {
            return mPort;
        }
    }

    public double ping
    {
        get
        {
            return mPing;
        }
    }

    public void connect(string ip, int port)
    {
        mStopped = false;
        mIPAddress = ip;
        mPort = port;
        mConnected = false;
        // Only sets flags; the worker thread sees mStartConnect on its next pass, within about 10
        // ms, and performs the connect.
        mStartConnect = true;
    }

    public void loop()
    {
        if (mStopped || !mConnected)
        {
            return;
        }
        _try_send_a_ping_();
        // mConnected is checked again because a failed heartbeat write resets the state and clears
        // mConnecter.
        if (mConnected && mConnecter.Client.Poll(500, SelectMode.SelectRead)) //don't wait more than 0.5 ms.
        {
            _recv_data_();
        }
    }

    public bool send(Packet pkt)
    {
        // The header must be built before writing so the receiver can frame the message; pos() is
        // the full length.
        pkt.buildHeader();
        mConnecter.GetStream().Write(pkt.bytes(), 0, pkt.pos());		
		return true;
    }

    public void disconnect()
    {
        if (mStopped || !mConnected)
        {
            return;
        }
        mConnecter.GetStream().Close();
        mConnecter.Close();
        mStopped = true;
        resetAll();
    }

    public void stopConnecting()
    {
        if (mStopped)
        {
            return;
        }
        mStopped = true;
        resetAll();
    }

    private void _work_loop_()
    {
        // Connect blocks this thread, not the main thread; both success and failure are reported
        // through _on_connection_end_, unless stopConnecting stopped the attempt.
        while (true)
        {
            try
            {
                if (mStartConnect)
                {
                    mStartConnect = false;
                    mConnecter = new TcpClient();
                    mConnecter.Connect(mIPAddress, mPort);
                    mConnected = mConnecter.Connected;
                    _on_connection_end_();
                }
            }
            catch (Exception ex)
            {
                Debug.Log("connect error : " + ex.Message);
                _on_connection_end_();
            }
            Thread.Sleep(10);
        }
    }

    private void _recv_data_()
    {
        int dataSize = 0;
        try
        {
            dataSize = mConnecter.GetStream().Read(mReadBuffer, 0, mReadBuffer.Length);
        }
        catch (Exception ex)
        {
            _on_connection_lost_("[recv_data] connection lost : " + ex.Message);
            return;
        }
        if (dataSize < 1)
        {
            _on_connection_lost_("[recv_data] connection lost receive data length : " + dataSize);
            return;
        }

        // Bytes accumulate in mRecvBuffer because one read may hold part of a packet or several
        // packets.
        int resize = mRecvBuffer.Count + dataSize;
        if (mRecvBuffer.Capacity < resize)
        {
            mRecvBuffer.Capacity = resize;
        }
        for (int i = 0; i < dataSize; ++i)
        {
            mRecvBuffer.Add(mReadBuffer[i]);
        }
        while (true)
        {
            if (mRecvBuffer.Count < 4)
            {
                break;
            }
            byte[] rcv_pkt = mRecvBuffer.ToArray();
            int pkt_len = BitConverter.ToInt32(rcv_pkt, 0);
            // A length shorter than header plus command is handled like an incomplete packet, so
            // the loop stops. For example, 20 buffered bytes whose first packet is 12 long
            // dispatch that packet and leave 8; if the next length says 16, the loop waits for
            // more data.
            if (pkt_len > mRecvBuffer.Count || pkt_len < 8)//never find that packet
            {
                break;
            }
            // A reply whose command field is USER_HEART_BEAT is taken as the ping echo and is not
            // passed on to onReadPacketEvent.
            if (BitConverter.ToInt32(rcv_pkt, 4) == (int)NetCode.CMD_RECV.USER_HEART_BEAT)
            {
                _on_recv_ping_packet_(new Packet(rcv_pkt, 0, pkt_len));
            }
            else
            {
                // Handlers run synchronously on the thread calling loop and receive a packet that
                // still starts with its length field.
                onReadPacketEvent(new Packet(rcv_pkt, 0, pkt_len));
            }
            mRecvBuffer.RemoveRange(0, pkt_len);
        }
    }

    private void _on_recv_ping_packet_(Packet pkt)
    {
        DateTime sendPing = DateTime.FromBinary(BitConverter.ToInt64(pkt.bytes(), 12));
        // Half of the round trip minus loopInterval gives the one-way estimate; for example, a 50
        // ms round trip with loopInterval 1 gives (50 - 1) * 0.5 = 24.5.
        mPing = ( ( DateTime.Now - sendPing).TotalMilliseconds - loopInterval)*0.5f; //receive ping packet time
        mTotalPing += mPing;
        // Running mean of up to five samples: after the fifth sample the count passes 5, so sum
        // and count restart and the next estimate uses a single sample.
        mPing = mTotalPing / mPingCount++;
        if (mPingCount > 5)
        {
            mPingCount = 1;
            mTotalPing = 0;
        }
    }

    private void _try_send_a_ping_()
    {
        if ((DateTime.Now - mLastPingTime).TotalMilliseconds < 2000)
        {
            return;
        }
        // Stamps the current time into bytes 8-15 so the echo can be timed; the reply's time is
        // read at offset 12.
        System.Buffer.BlockCopy(BitConverter.GetBytes(DateTime.Now.ToBinary()), 0, mPingBuffer, 8, 8);
        try
        {
            mConnecter.GetStream().Write(mPingBuffer, 0, mPingBuffer.Length);
        }
        catch (Exception ex)
        {
            _on_connection_lost_("[send_ping] connection lost : " + ex.Message);
            return;
        }
        mLastPingTime = DateTime.Now;
    }

    private void _on_connection_end_()
    {
        // A stop requested while connecting suppresses both events.
        if (mStopped)
        {
            return;
        }
        if (mConnected)
        {
            mMainThread.post(new Job(onConnectOK));
            mLastPingTime = DateTime.Now;
        }
        else
        {
            mMainThread.post(new Job(onConnectFailed));
            mStopped = true;
            resetAll();
        }
    }

    private void _on_connection_lost_(string reason)
    {
        // Unlike connect results, this callback is not posted; it runs on the thread that hit the
        // error.
        onConnectLost();
        mStopped = true;
        resetAll();
    }

    private void onConnectOK()
    {
        if (onConnectOKEvent != null)
        {
            onConnectOKEvent();
        }
    }

    private void onConnectFailed()
    {
        if (onConnectFailedEvent != null)
        {
            onConnectFailedEvent();
        }
    }

    private void onConnectLost()
    {
        if (onConnectLostEvent != null)
        {
            onConnectLostEvent();
        }
    }

}
