using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;
using System;
using System.Threading;
using System.Collections.Generic;
using HTTP;
using UnityEngine;



/// <summary>
/// Singleton that keeps one push-server socket alive on a background thread. It retries 2 s after
/// any failure and hands push commands to the main thread through m_TaskList.
/// </summary>
public class TCPManager : MonoBehaviour
{
    public const short RESPONSE_SUCCESS = 1;
    const short TCPVersions = 1;

    public const short LoginRequest = 1001;
    public const short HeartbeatRequest = 1002;
    public const short MessageRequest = 1003;
    public const short SystemMessagesRequest = 1004;
    
    public const short LoginResponse = 2001;
    public const short HeartbeatResponse = 2002;
    public const short MessageResponse = 2003;
    public const short SystemMessagesResponse = 2004;
    public const short PushMessagesResponse = 2005;
    public const short PushSystemMessagesResponse = 2006;
    public const short GetPubKResponse = 2007;
    public const short GetPlayerInfo = 2008;

    private Socket mSocket = null;
    private Thread mThread;
    private Thread mHeartThread;

    private int m_PlayerID = 1234;
    private String Prik = "PRIVATE_KEY_PLACEHOLDER";
    private int m_OfferSet = 0;

    object m_sender;
    /// <summary>
    /// Static, so every instance shares it. The socket thread adds to it (AddTask) and TcpProcess
    /// removes from it; both lock the list itself.
    /// </summary>
    public static List<int> m_TaskList = new List<int>();


    /// <summary>
    /// The first m_OfferSet bytes hold an unfinished frame kept from the previous read. New data is
    /// received after them.
    /// </summary>
    byte[] RevBuff = new byte[2048];

    public static string m_ServerHost = "push.pushhost.example";
    public static int m_ServerPort = 9501;

    bool Receive;
    bool isClose = true;
    /// <summary>
    /// 心跳检测
    /// </summary>
    bool DetectionHeart = true;

    private static TCPManager Tcpinstance;
    public static TCPManager TcpInstance 
    {
        get { return Tcpinstance; }
    }


    void Start()
    {

    }

    /// <summary>
    /// Only the first instance survives; later copies destroy themselves before claiming
    /// Tcpinstance.
    /// </summary>
    void Awake()
    {
        if (Tcpinstance != null && Tcpinstance != this)
        {
            Destroy(gameObject);
            return;
        }
        Tcpinstance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Pops at most one command per call, so the caller has to poll this repeatedly to drain the
    /// queue. The callback runs while the lock is held.
    /// </summary>
    public void TcpProcess()
    {
        lock (m_TaskList)
        {
            if (m_TaskList.Count > 0)
            {
                int cmd = m_TaskList[0];
                m_TaskList.RemoveAt(0);
                if (mTcpCallback != null)
                {
                    mTcpCallback(cmd);
                }
            }

        }
    }

    TcpCallback mTcpCallback;
    /// <summary>
    /// 连接Tcp 服务器 
    /// </summary>
    /// <param name="address">IP</param>
    /// <param name="port">端口</param>
    /// <param name="callback">运行时的回调函数</param>
    public void ConnectToServer(int PlayerID, string address, int port, TcpCallback callback)
    {
        // Cleared first so commands from an earlier connection never reach the new callback.
        m_TaskList.Clear();
        mTcpCallback = callback;
        m_ServerHost = address;
        m_ServerPort = port;
        m_PlayerID = PlayerID;
        // Each loop keeps running only while its thread is still the one stored here, so calling
        // this again retires the previous loops after their current wait.
        mThread = new Thread(SocketThread);
        isClose = false;
        mThread.IsBackground = true;
        mThread.Start();

        // Not marked background, unlike mThread; it ends through isClose or by being replaced.
        mHeartThread = new Thread(HeartThread);
        mHeartThread.Start();
    }

    /// <summary>
    /// 关闭Tcp连接
    /// </summary>
    public void Close()
    {
        // Clearing mHeartThread stops the heartbeat loop after its sleep. Closing the socket makes
        // a blocked Receive fail, so Rev returns false and the receive loop then sees isClose.
        mTcpCallback = null;
        mHeartThread = null;
        isClose = true;
        if (mSocket != null)
        {
            mSocket.Close();
        }
    }

    /// <summary>
    /// Every 30 s: if no HeartbeatResponse arrived since the last probe, close the socket so
    /// SocketThread reconnects; otherwise clear the flag and probe again. A silent link is
    /// therefore dropped within 30 to 60 s.
    /// </summary>
    void HeartThread()
    {
        while (!isClose && mHeartThread == Thread.CurrentThread)
        {
            Thread.Sleep(1000 * 30);
            if (mSocket != null && mSocket.Connected)
            {
                if (!DetectionHeart)
                {
                    mSocket.Close();
                }
                else
                {
                    DetectionHeart = false;
                    SendRequest(null, HeartbeatRequest);
                }

            }
        }

    }


    /// <summary>
    /// Only this thread creates or nulls mSocket. Any connect or receive failure waits 2 s before
    /// retrying.
    /// </summary>
    void SocketThread()
    {
        while (!isClose && mThread == Thread.CurrentThread)
        {
            if (mSocket == null)
            {
                if (!Connect())
                {
                    mSocket = null;
                    Thread.Sleep(2000);
                    continue;
                }
            }

            if (!Rev())
            {
                mSocket.Close();
                mSocket = null;
                Thread.Sleep(2000);
                continue;
            }
        }
    }

    /// <summary>
    /// Resets the heartbeat flag and the buffer offset so a new connection starts with no leftover
    /// bytes. Host names resolve to their first IPv4 address.
    /// </summary>
    bool Connect()
    {
        DetectionHeart = true;
        m_OfferSet = 0;
        mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        IPAddress ip = null;
        try
        {
            if (IPAddress.TryParse(m_ServerHost, out ip) == false)
                ip = Dns.GetHostAddresses(m_ServerHost, AddressFamily.InterNetwork)[0];
        }
        catch (Exception e)
        {
            mSocket.Close();
            mSocket = null;
            Debug.LogError(e.ToString());
            return false;
        }
        IPEndPoint ie = new IPEndPoint(ip, m_ServerPort);


        try
        {
            mSocket.Connect(ie);
            Debug.Log(" Connect Success IP: "+ip+" Port : "+m_ServerPort);
        }
        catch (Exception e)
        {
            mSocket.Close();
            mSocket = null;
            Debug.LogError(e.ToString());
            return false;
        }
        if (mSocket.Connected)
        {
            // Queued so the main thread learns of every successful (re)connect.
            AddTask(GetPlayerInfo);
        }
        return mSocket.Connected; 
    }

    /// <summary>
    /// False means the connection must be dropped: the peer closed it (0 bytes), Paser returned -1,
    /// or 2048 leftover bytes leave no room for another read.
    /// </summary>
    bool Rev()
    {          
        try
        {
            if (!mSocket.Connected)
                return false;     

            int recCount = mSocket.Receive(RevBuff, m_OfferSet, 2048 - m_OfferSet, SocketFlags.None);
            Debug.Log("receive "+recCount);
            if (recCount <= 0)
            {
                Debug.Log("250hang i : "+recCount);
                return false;
            }
            // Leftover and new bytes are parsed together as one block starting at index 0.
            m_OfferSet = Paser(RevBuff, recCount + m_OfferSet);
            if (m_OfferSet == -1 || m_OfferSet >= 2048)
            {
                Debug.Log("OFFERSET : "+m_OfferSet);
                return false;
            }    
            return true;
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning("Failed to clientSocket error: " + ex);
            return false;
        }
    }

    void MyCallBack(IAsyncResult ar)
    {
    }

    /// <summary>
    /// Frame is a 6-byte header of three big-endian Int16 (version, command, body length), then the
    /// body. A 36-byte login body gives 42 bytes starting 00 01 03 E9 00 24. The length is cast to
    /// short, so bodies above 32767 bytes do not fit.
    /// </summary>
    public void SendRequest(byte[] data, short RequestID = 0)
    {
        short DataLength = 0;
        if (data != null)
        {
            DataLength = (short)data.Length;
        }
        
        //发送数据
        byte[] SendData = new byte[DataLength + 6];
        Int16 version = IPAddress.HostToNetworkOrder(TCPVersions);
        byte[] bversion = BitConverter.GetBytes(version);
        bversion.CopyTo(SendData, 0);

        Int16 cmdID = IPAddress.HostToNetworkOrder(RequestID);
        byte[] bcmdID = BitConverter.GetBytes(cmdID);
        bcmdID.CopyTo(SendData, 2);

        Int16 dataLen = IPAddress.HostToNetworkOrder(DataLength);
        byte[] bdataLen = BitConverter.GetBytes(dataLen);
        bdataLen.CopyTo(SendData, 4);

        if (DataLength > 0)
        {
            data.CopyTo(SendData, 6);
        }


        // mSocket is read once so the null check and the send use the same socket even if the
        // socket thread replaces it. When not connected, nothing is sent.
        Socket socket = mSocket;
        if (socket != null && socket.Connected )
        { 
            IAsyncResult ar = socket.BeginSend(SendData, 0, SendData.Length, SocketFlags.None, MyCallBack, socket);
            // Waits up to 5 s; on timeout the socket is closed, which makes the receive loop
            // reconnect.
            bool success = ar.AsyncWaitHandle.WaitOne(5000, true);
            if (!success)
            {
                socket.Close();
                Debug.Log("Send Time Out");
                return;
            }
           
           
        }
    }

    /// <summary>
    /// Returns how many unconsumed bytes were moved to the start of RevBuff, or -1 to drop the
    /// connection. The move always works on RevBuff, so bytes has to be RevBuff.
    /// </summary>
    int Paser(byte[] bytes, int bytelen)
    {
        int Offset = 0;
        while (bytelen >= Offset + 6)
        {
            Int16 version = BitConverter.ToInt16(bytes, Offset);
            version = IPAddress.NetworkToHostOrder(version);
            Offset += 2;
            Int16 cmdld = BitConverter.ToInt16(bytes, Offset);
            cmdld = IPAddress.NetworkToHostOrder(cmdld);
            Offset += 2;
            Int16 datalen = BitConverter.ToInt16(bytes, Offset);
            datalen = IPAddress.NetworkToHostOrder(datalen);

            // Body not complete yet: step back 4 bytes to the frame start and keep header plus
            // partial body. Example: 10 bytes received, datalen 20, Offset 4: next = 10 - 4 + 4 =
            // 10, so all 10 bytes stay.
            if (datalen + Offset + 2 > bytelen)
            {
                int next = bytelen - Offset + 4;
                Array.Copy(RevBuff, Offset - 4, RevBuff, 0, next);
                return next;
            }
            Offset += 2;

            Debug.Log("接收到的包体长度：" + datalen + "， 命令编号是" + cmdld +", 版本号是 = "+version+"," + "包体内容：");

            BaseResponse recBase = new BaseResponse();
            recBase.SetVersion(version);
            recBase.SetCmdld(cmdld);
            recBase.SetDataLen(datalen);
            switch (recBase.BackCmdld)
            {
                // The challenge body has to be exactly 4 bytes; anything else drops the
                // connection. The answer is sent as the login.
                case GetPubKResponse:
                    if (datalen != 4)
                        return -1;
                    byte[] Data = CalHash(bytes, Offset, datalen);
                    SendLogin(Data);
                    break;
                case LoginResponse:
                    break;
                case HeartbeatResponse:
                    // Tells HeartThread the last probe was answered.
                    DetectionHeart = true;                    
                    break;
                case MessageResponse:
                    break;
                case SystemMessagesResponse:
                    break;
                case PushMessagesResponse:
                    // Only the two push commands are handed to the main thread.
                    AddTask(recBase.BackCmdld); 
                    break;
                case PushSystemMessagesResponse:
                     AddTask(recBase.BackCmdld); 
                    break;
                default: //无此协议
                    break;
            }

            Offset += datalen;
        }

        // Fewer than 6 bytes left: they are kept for the next read.
        int n = bytelen - Offset;
        Array.Copy(RevBuff, Offset, RevBuff, 0, n);
        return n;
    }

    void AddTask(short task)
    {
        lock (m_TaskList)
        {
            m_TaskList.Add(task);
        }
    }

    /// <summary>
    /// Login proof: the challenge as decimal text followed by Prik, hashed with MD5 and sent as 32
    /// lowercase hex characters in ASCII. A challenge of 42 hashes "42" + Prik.
    /// </summary>
    byte[] CalHash(byte[] bytes, int offset, short datalen)
    {
        int Data = BitConverter.ToInt32(bytes, offset);
        Data = IPAddress.NetworkToHostOrder(Data);

        string OpenPublicKey = Data.ToString();
        OpenPublicKey += Prik;
        //md5加密处理

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] Hash = md5.ComputeHash(Encoding.Default.GetBytes(OpenPublicKey));
        string s = string.Empty;
        for (int i = 0; i < Hash.Length; i++)
            s += Hash[i].ToString("x2");

        return Encoding.ASCII.GetBytes(s);
    }

    void SendLogin(byte[] data)
    {
        // Body is the 4-byte big-endian player ID followed by the 32 hash bytes, 36 bytes in all.
        int playerid = IPAddress.HostToNetworkOrder(m_PlayerID);
        byte[] playeridBuff = BitConverter.GetBytes(playerid);
        byte[] temp = new byte[playeridBuff.Length + data.Length];
        playeridBuff.CopyTo(temp, 0);
        data.CopyTo(temp, playeridBuff.Length);
        SendRequest(temp, LoginRequest);
    }

    /// <summary>
    /// 发送消息体
    /// </summary>
    /// <param name="ToPlayerID"></param>
    public void SendMessage(List<int> ToPlayerID)
    {
        // Body is an Int16 count, then that many big-endian Int32 IDs; 3 IDs give 2 + 12 = 14
        // bytes.
        short num = (short)ToPlayerID.Count;
        byte[] d = new byte[num * 4 + 2];
        Int16 bnum = IPAddress.HostToNetworkOrder(num);
        byte[] bnums = BitConverter.GetBytes(bnum);
        bnums.CopyTo(d, 0);

        for (int i = 0; i < num; i++)
        {
            int id = IPAddress.HostToNetworkOrder(ToPlayerID[i]);
            byte[] ids = BitConverter.GetBytes(id);
            ids.CopyTo(d, 2 + 4 * i);
        }
        SendRequest(d, MessageRequest);
    }

    /// <summary>
    /// 系统消息
    /// </summary>
    /// <param name="ToPlayerNum"></param>
    /// <param name="ToPlayerID"></param>
    public void SystemMessage(short ToPlayerNum, List<int> ToPlayerID)
    {
        // Same layout as SendMessage, but the count comes from ToPlayerNum, so the list needs at
        // least that many entries.
        byte[] d = new byte[ToPlayerNum * 4 + 2];
        Int16 bnum = IPAddress.HostToNetworkOrder(ToPlayerNum);
        byte[] bnums = BitConverter.GetBytes(bnum);
        bnums.CopyTo(d, 0);

        for (int i = 0; i < ToPlayerNum; i++)
        {
            int id = IPAddress.HostToNetworkOrder(ToPlayerID[i]);
            byte[] ids = BitConverter.GetBytes(id);
            ids.CopyTo(d, 2 + 4 * i);
        }
        SendRequest(d, SystemMessagesRequest);

    }

    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
        try
        {
            // Lets the heartbeat thread, which is not a background thread, end after its current
            // sleep.
            Close();
        }
        catch (Exception ex)
        {
            Debug.LogWarning("mThread.Abort: " + ex);
        }
    }
}
