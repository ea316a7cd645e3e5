/*
 * Keeps one TCP connection to a chat-room server and turns its binary packets into callbacks for
 * the room UI. ConnectToServer starts a socket thread, which reconnects every 2 seconds while the
 * connection is down and otherwise reads into a 2048-byte buffer, and a heartbeat thread that
 * sends a ping every 30 seconds. Every packet in either direction has a 6-byte big-endian header
 * (version, command, body length) followed by the body. Parser splits the stream into packets and
 * sends each known command to a handler. Handlers that touch scenes or coroutines only set flags,
 * and FixedUpdate acts on those flags on the main thread.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using System.Net;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 房间内的网络控制器
/// </summary>
public class ChatRoomManager : MonoBehaviour
{
    public const short RESPONSE_SUCCESS = 1;
    /// <summary>
    /// Static and shared by every instance; AddTask appends and RoomProcess removes, both under a
    /// lock on the list itself, because they may run on different threads.
    /// </summary>
    static public List<int> m_TaskList = new List<int>();

    public static string m_ServerHost = "192.168.10.62";
    public static int m_ServerPort = 7777;
    
    private Socket mSocket;
    private Thread mThread;
    private Thread mHeartThread;
  
    private const short Version = 1;
    /// <summary>
    /// Count of bytes from a packet that arrived only in part, kept at the start of receiveBuffer;
    /// the next Receive writes after them. Connect resets it to 0 so a new connection never appends
    /// to old data.
    /// </summary>
    private int m_OfferSet = 0;

    private object m_sender;
    private bool Receive = false;

    private int m_PlayerID = 1234;
    private int m_RoomID = 1;
    /// <summary>
    /// Set by SendEnterRoom and run once by FixedUpdate on the main thread after the enter-room
    /// response arrives, then cleared.
    /// </summary>
    System.Action m_callBack;
    System.Action<short> m_errorCallBack;
    /// <summary>
    /// Receives the command codes that RoomProcess takes from m_TaskList; Close sets it to null.
    /// </summary>
    RoomCallback mCallback;

    /// <summary>
    /// Raised on the socket thread by CheckCallBack, so that m_callBack runs on the main thread in
    /// the next FixedUpdate rather than on the socket thread.
    /// </summary>
    bool bCallBack = false;
    System.Action TurnCallBack;
    System.Action<int,int, Dictionary<string,int>,short> ChangeCallBack;
    System.Action<ChatMessage> ChatPushCallBack; 
    System.Action<int> UpStageCallBack;
    System.Action<int,bool> m_ManEnter;

    /// <summary>
    /// Set by ProcessEnterRoom; FixedUpdate sees it and starts WaitForUpStage, which clears it.
    /// </summary>
    bool bGetMyStage;
    /// <summary>
    /// This client's stage index from the enter-room response; WaitForUpStage reports it only when
    /// it is above 0.
    /// </summary>
    short MyIndex = 0;

    /// <summary>
    /// Stays set until the loaded level is RoomScene, so the chat-history request waits until
    /// EnterRoom has loaded that scene.
    /// </summary>
    bool bGetChatList = false;

    System.Action<int,int> m_CurrentAction;
    System.Action ChatCallBack;
    #region Request CMD
    /// <summary>
    /// Command codes for packets sent from client to server, written into the command field of the
    /// header by SendRequest.
    /// </summary>
    public const short EnterRoomRequest = 1001;
    public const short HeartbeatRequest = 1002;
    public const short SendChatRequest = 1003;
    public const short UpRequest = 1004;
    public const short ShowOverRequest = 1005;
    public const short ReadyRequest = 1006;
    #endregion
    #region Response CMD
    /// <summary>
    /// Command codes for packets from the server, matched in the Parser switch; any other code is
    /// skipped by its body length.
    /// </summary>
    public const short PublicKeyResponse = 2000;
    public const short EnterRoomResponse = 2001;
    public const short ManEnterResponse = 2101;
    public const short ManLeaveResponse = 2108;
    public const short HeartbeatResponse = 2002;
    public const short GetChatResponse = 2103;
    public const short SendChatResponse = 2003;
    public const short UpResponse = 2004;
    public const short UpTurnResponse = 2005;
    public const short StartShowResponse = 2006;
    public const short ChangeManResponse = 2106;
    #endregion

    /// <summary>
    /// CalHash appends this text to the decimal form of the server's 4-byte key before computing
    /// the MD5 hash.
    /// </summary>
    private string privateKey = "YOUR_ROOM_KEY";
    /// <summary>
    /// Holds at most 2048 bytes, so a packet body may be at most 2042 bytes (2048 minus the 6-byte
    /// header); Parser rejects any longer length.
    /// </summary>
    private byte[] receiveBuffer = new byte[2048];
    private static ChatRoomManager _instance = null;
    /// <summary>
    /// Both worker loops run only while this is false: ConnectToServer clears it before it starts
    /// the threads, and Close sets it.
    /// </summary>
    bool isClose = true;
    /// <summary>
    /// Cleared by HeartThread when it sends a ping and set again by HeartbeatResponse or Connect;
    /// if it is still false on the next tick, the connection is treated as dead.
    /// </summary>
    bool DetectionHeart = true;


    public static ChatRoomManager Instance { get => _instance; set => _instance = value; }

    //确保ChatRoomManager是单利的
    void Awake()
    {
        // Only one manager may exist. An older instance is closed, which also destroys its
        // GameObject, and this one takes its place and survives scene loads.
        if (_instance != null && _instance != this)
        {
            _instance.Close(); // 释放对象。
        }
        _instance = this; // 新的对象实例。（非必需）
        DontDestroyOnLoad(gameObject);

        // ReceivePlayerID becomes the default handler for players entering and leaving; a later
        // PushManEnter call replaces it.
        PushManEnter(ReceivePlayerID);
    }

    void FixedUpdate()
    {
        // Clears the flag before it invokes the callback, and clears the callback after, so each
        // enter-room completion runs only once.
        if (bCallBack)
        {
            bCallBack = false;
            if (m_callBack != null)
            {
                m_callBack();
                m_callBack = null;
            }
        }
#region WaitLogic
        // Stops any running WaitForUpStage before it starts a new one, so only one wait loop is
        // active; the coroutine clears the flag itself.
        if (bGetMyStage)
        {
            StopCoroutine("WaitForUpStage");
            StartCoroutine("WaitForUpStage");
           
        }

        // The parameterless GetChatListCallBack overload handles the result and copies each entry
        // of NetworkManager.Instance.TempChatList to the chat callback.
        if (bGetChatList && Application.loadedLevelName == "RoomScene")
        {
            bGetChatList = false;
            NetworkManager.Instance.SendChatRoomMessageRequest(GetChatListCallBack, m_RoomID);
        }
        #endregion
    }

    /// <summary>
    /// main thread 调用，用于调用socket 的回调
    /// </summary>
    public void RoomProcess()
    {
        // Handles at most one queued command per call, oldest first. The lock is held while
        // mCallback runs, so AddTask on another thread waits until the callback returns.
        lock (m_TaskList)
        {
            if (m_TaskList.Count > 0)
            {
                int cmd = m_TaskList[0];
                m_TaskList.RemoveAt(0);
                if (mCallback != null)
                {
                    mCallback(cmd);

                }
            }

        }
    }
    public void TurnPush(System.Action CallBack)
    {
        TurnCallBack = CallBack;
    }

    public void ChangePush(System.Action<int, int, Dictionary<string, int>,short> CallBack)
    {
        ChangeCallBack = CallBack;
    }

    public void ChatPush(System.Action<ChatMessage> CallBack)
    {
        ChatPushCallBack = CallBack;
    }

    public void UpPush(System.Action<int> CallBack)
    {
        UpStageCallBack = CallBack;
    }

    /// <summary>
    /// 连接服务器
    /// </summary>
    /// <param name="PlayerID">PlayerID</param>
    /// <param name="RoomID">RoomID</param>
    public void ConnectToServer(int PlayerID, int RoomID, RoomCallback callback)
    {
        // Clears commands left from an earlier connection, because the queue is static.
        m_TaskList.Clear();

        mCallback = callback;
        
        // Host and port come from AppController each time a connection is made; Connect uses them
        // on every reconnect attempt.
        m_ServerHost = AppController.Instance.RoomHost;
        m_ServerPort = AppController.Instance.RoomPort;

        m_PlayerID = PlayerID;
        m_RoomID = RoomID;
        mThread = new Thread(new ThreadStart(SocketThread));
        // Must be false before either thread starts, or both loops would end at once.
        isClose = false;
        // A background thread does not keep the process alive when the application exits.
        mThread.IsBackground = true;
        mThread.Start();

        // The heartbeat thread reads the same isClose flag and the same mSocket field as the
        // socket thread.
        mHeartThread = new Thread(HeartThread);
        mHeartThread.Start();
    }

    public void Close()
    {
        // Dropping the callback first means no further commands reach the caller while shutdown
        // goes on.
        mCallback = null;

        mHeartThread = null;
        // Both worker loops check this flag at the top of each pass and stop after the current
        // pass.
        isClose = true;

        if (mSocket != null)
        {
            // Closing the socket makes a blocking Receive on the socket thread fail, so that
            // thread reaches its isClose check.
            mSocket.Close();
        }

        // Destroying the GameObject ends the coroutines and the FixedUpdate handling of this
        // instance.
        Destroy(this.gameObject);

    }

    void HeartThread()
    {
        while (!isClose)
        {
            // The 30-second wait comes before each check, so the first ping goes out 30 seconds
            // after the thread starts.
            Thread.Sleep(30000);
            if (mSocket != null && mSocket.Connected)
            {
                // No HeartbeatResponse since the last ping: closing the socket makes Response
                // fail, and SocketThread then reconnects.
                if (!DetectionHeart)
                {
                    mSocket.Close();
                }
                else
                {
                    // The flag is cleared before the send, so a reply that arrives at once sets it
                    // back to true.
                    DetectionHeart = false;
                    // A null body gives a 6-byte packet with body length 0.
                    SendRequest(null, HeartbeatRequest);
                    
                }
               
            }
        }

    }


    /// <summary>
    /// 线程启动处
    /// </summary>
    void SocketThread()
    {
        while (!isClose)
        {
            // Connect is tried only when there is no socket. If it fails, the thread waits 2
            // seconds and tries again until Close sets isClose.
            if (mSocket == null && !Connect())
            {
                mSocket = null;
                Thread.Sleep(2000);
                continue;
            }

            // Response blocks in Receive. A closed connection, a receive error or a bad packet
            // makes it return false, and the socket is then dropped so the next pass reconnects.
            if (!Response())
            {
                mSocket.Close();
                mSocket = null;
                Thread.Sleep(2000);
                continue;
            }
        }
    }

    /// <summary>
    /// 请求连接服务器
    /// </summary>
    /// <returns>如果连接成功返回TRUE,否则返回FALSE</returns>
    bool Connect()
    {
        // A new connection begins with no ping outstanding and an empty receive buffer.
        DetectionHeart = true;
        m_OfferSet = 0;
        mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        IPAddress ip ;

        try
        {
            // A numeric address is used as it is; otherwise the name is resolved through DNS and
            // the first IPv4 address is taken.
            if (!IPAddress.TryParse(m_ServerHost, out ip))
            {
                // A failed lookup, or an empty result that makes [0] throw, is handled in the
                // catch below, and the attempt returns false.
                ip = Dns.GetHostAddresses(m_ServerHost, AddressFamily.InterNetwork)[0];
            }
        }
        catch (Exception e)
        {
            mSocket.Close();
            mSocket = null;

            Debug.LogError(e.ToString());
            return false;
        }

        IPEndPoint IpEnd = new IPEndPoint(ip, m_ServerPort);

        try
        {
            mSocket.Connect(IpEnd);
            Debug.Log(" Connect Success IP: " + ip + " Port : " + m_ServerPort);
        }
        catch (Exception e)
        {
            mSocket.Close();
            mSocket = null;
            Debug.LogError(e.ToString());
            return false;
        }

        // The result decides whether SocketThread goes on to Response or waits and retries.
        return mSocket.Connected;
    }

    /// <summary>
    /// 将历史聊天记录刷入聊天页面
    /// </summary>
    /// <param name="msg"></param>
    void GetChatListCallBack(ChatMessage msg)
    {
        // Chat history and live chat pushes both reach the UI through this one callback.
        if (ChatPushCallBack != null)
        {
            ChatPushCallBack(msg);
        }

    }
    void GetChatListCallBack()
    {
        // Each stored entry is copied field by field into a new ChatMessage before it is passed
        // on.
        for (int i = 0; i < NetworkManager.Instance.TempChatList.Count; i++)
        {
            ChatMessage tempMsg = NetworkManager.Instance.TempChatList[i];
            ChatMessage msg = new ChatMessage();
            msg.Type = tempMsg.Type;
            msg.Flag = tempMsg.Flag;
            msg.FromID = tempMsg.FromID;
            msg.Name = tempMsg.Name;
            msg.TimeStamp = tempMsg.TimeStamp;
            msg.content = tempMsg.content;
            GetChatListCallBack(msg);
        }
    }
    bool Response()
    {
        try
        {
            if (!mSocket.Connected) return false;
            // Reads after the m_OfferSet bytes of partial data, into the space left in the
            // 2048-byte buffer.
            int len = mSocket.Receive(receiveBuffer, m_OfferSet, 2048 - m_OfferSet, SocketFlags.None);
            Debug.Log("receive " + len);
            // A result of 0 means the server closed the connection, and the caller then
            // reconnects.
            if (len <= 0)
            {
                Debug.Log("207hang i : " + len);
                return false;
            }

            // Parser is given the total number of valid bytes (kept bytes plus new ones) and
            // returns how many trailing bytes it kept for the next read, or -1 for a bad packet.
            m_OfferSet = Parser(receiveBuffer, len + m_OfferSet);
            // Returning false for -1 makes SocketThread drop and rebuild the connection. Keeping
            // 2048 or more bytes would leave no room in the buffer for the next Receive.
            if (m_OfferSet == -1 || m_OfferSet >= 2048)
            {
                Debug.Log("OFFERSET : " + m_OfferSet);
                return false;
            }
            return true;

        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed to clientSocket error: " + e);

            return false;
        }
    }

    void MyCallBack(IAsyncResult ar)
    {

    }
    /// <summary>
    /// Builds the 6-byte header (version, command, body length), each as a 16-bit big-endian value,
    /// and appends the body. A heartbeat passes null and sends only the header.
    /// </summary>
    public void SendRequest(byte[] data, short RequestID = 0)
    {
        short datalen = 0;
        if (data != null)
        {
            datalen = (short)data.Length;
        }
        // For example, a 42-byte ReadyRequest body gives a 48-byte packet.
        byte[] package = new byte[datalen + 6];


        // HostToNetworkOrder followed by GetBytes puts the bytes in big-endian order, which Parser
        // expects on the receiving side as well.
        short version = IPAddress.HostToNetworkOrder(Version);
        byte[] tmp_vesion = BitConverter.GetBytes(version);
        tmp_vesion.CopyTo(package, 0);

        short cmdID = IPAddress.HostToNetworkOrder(RequestID);
        byte[] tmp_cmdID = BitConverter.GetBytes(cmdID);
        tmp_cmdID.CopyTo(package, 2);

        short DataLen = IPAddress.HostToNetworkOrder(datalen);
        byte[] tmp_dataLen = BitConverter.GetBytes(DataLen);
        tmp_dataLen.CopyTo(package, 4);

        if (datalen > 0)
        {
            data.CopyTo(package, 6);
        }
       
        // A local copy of mSocket is used because the socket thread and Close may set the field to
        // null at any moment.
        Socket socket = mSocket;
        if (socket != null && socket.Connected)
        {
            IAsyncResult ar = socket.BeginSend(package, 0, package.Length, SocketFlags.None, new AsyncCallback(MyCallBack), socket);
            // Waits up to 5 seconds for the send to finish, so the calling thread blocks for that
            // time at most.
            bool success = ar.AsyncWaitHandle.WaitOne(5000, true);
           
            if (!success)
            {
                // After a timeout the socket is closed, and the socket thread then sees a failed
                // receive and reconnects.
                socket.Close();
                Debug.Log("Send Time Out");
            }
        }
    }

    /// <summary>
    /// Walks the packets in bytes[0..bytelen). Each complete packet goes to its handler; a packet
    /// that is only partly received is moved to the front of the buffer and its byte count
    /// returned; -1 is returned for a packet that breaks the length rules.
    /// </summary>
    int Parser(byte[] bytes, int bytelen)
    {
        int offset = 0;
        // Fewer than 6 bytes cannot hold a header, so they are kept for the next read.
        while ((bytelen - offset)>=6)
        {
            short datalen = 0;
            short version = 0;
            short cmdID = 0;

            version = BitConverter.ToInt16(bytes, offset);
            version = IPAddress.NetworkToHostOrder(version);
            offset = offset + 2;
            cmdID = BitConverter.ToInt16(bytes, offset);
            cmdID = IPAddress.NetworkToHostOrder(cmdID);
            offset = offset + 2;
            datalen = BitConverter.ToInt16(bytes, offset);
            datalen = IPAddress.NetworkToHostOrder(datalen);
            // A negative length, or a length that could never fit in the 2048-byte buffer, means
            // the stream cannot be parsed any further.
            if (datalen < 0 || datalen + 6 > receiveBuffer.Length)
            {
                return -1;
            }
            // Here offset points at the length field, so the packet ends at offset + 2 + datalen.
            // If that is beyond the data received, the packet is incomplete.
            if ((datalen + offset + 2) > bytelen)
            {
                // offset - 4 is where the header starts. For example, with 10 bytes received and a
                // header at 0 with datalen 8: 8 + 4 + 2 = 14 > 10, so the result is 10 - 4 + 4 =
                // 10 bytes kept, starting at 0.
                int result = bytelen - offset + 4;
                Array.Copy(receiveBuffer, offset - 4, receiveBuffer, 0, result);
                
                return result;
            }
            // offset now points at the first byte of the body, which is where every handler starts
            // reading.
            offset = offset + 2;
         
            Debug.Log("接收到的包体长度：" + datalen + "， 命令编号是" + cmdID + ", 版本号是 = " + version);
            BaseResponse response = new BaseResponse();
            response.SetVersion(version);
            response.SetCmdld(cmdID);
            response.SetDataLen(datalen);

            switch (response.BackCmdld)
            {
                // The body is exactly the server's 4-byte key. Its hash goes into the enter-room
                // request, and EnterRoom is the callback that runs after the server replies.
                case PublicKeyResponse:
                    if (datalen != 4)
                    {
                        return -1;
                    }
                    byte[] hash_key = CalHash(bytes, offset, datalen);
                    SendEnterRoom(hash_key, EnterRoom);
                    break;
                case EnterRoomResponse:
                    // The body is a 2-byte count, count player IDs of 4 bytes each, two 4-byte IDs
                    // and a 2-byte index: 12 + 4 × count bytes. For example, count 3 needs 24
                    // bytes.
                    if (datalen < 2)
                    {
                        return -1;
                    }
                    short enterCount = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bytes, offset));
                    if (enterCount < 0 || datalen < 12 + enterCount * 4)
                    {
                        return -1;
                    }
                    ProcessEnterRoom(bytes, offset);
                    break;
                case HeartbeatResponse:
                    // Any heartbeat reply marks the connection alive until the next ping.
                    DetectionHeart = true;
                    break;
                case GetChatResponse:
                    // The body is a 2-byte name length, the name, type (2), flag (2), sender ID
                    // (4), timestamp (4) and then the content, so 14 bytes plus the name length is
                    // the least allowed.
                    if (datalen < 2)
                    {
                        return -1;
                    }
                    short chatNameLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bytes, offset));
                    if (chatNameLen < 0 || datalen < 14 + chatNameLen)
                    {
                        return -1;
                    }
                    ProcessChatMessage(bytes, offset,datalen);

                    break;
                case SendChatResponse:
                    // The body is not read; the length check at the end of the loop skips past it.
                    SendSuccess();
                    break;
                case UpResponse:
                    // The body starts with a 4-byte result, which is passed to UpStageCallBack.
                    if (datalen < 4)
                    {
                        return -1;
                    }
                    UpSuccess(bytes, offset);
                    break;
                case UpTurnResponse:
                    // The server's turn notice is answered at once with this player's avatar data
                    // in a ReadyRequest.
                    YourTurn();
                    break;
                case StartShowResponse:
                    StartShow();
                    break;
                case ManEnterResponse:
                    // Enter and leave bodies each start with one 4-byte player ID.
                    if (datalen < 4)
                    {
                        return -1;
                    }
                    ProcessManEnter(bytes, offset);
                    break;
                case ManLeaveResponse:
                    if (datalen < 4)
                    {
                        return -1;
                    }
                    ProcessManLeave(bytes, offset);
                    break;
                case ChangeManResponse:
                    // The body is 11 four-byte values (player ID, sex and nine avatar parts) and a
                    // 2-byte ready state: 46 bytes.
                    if (datalen < 46)
                    {
                        return -1;
                    }
                    ChangeMan(bytes, offset);
                    break;
                default:
                    break;
            }
            // Moves to the next header by the length the header gives, even if the handler read
            // fewer bytes.
            offset += datalen;
        }


        // Fewer than 6 bytes are left; they are moved to the front of the buffer so the next
        // Receive completes the header.
        int remaining = bytelen - offset;
        Array.Copy(receiveBuffer, offset, receiveBuffer, 0, remaining);
     
        return remaining;
    }

    /// <summary>
    /// 进入房间
    /// </summary>
    void EnterRoom()
    {
        // Runs from FixedUpdate on the main thread, because it is stored in m_callBack and not
        // called from the socket thread.
        AppController.LoadLevel("RoomScene", true, true);
    }
    /// <summary>
    /// Runs on the socket thread during Parser, so m_ManEnter is called on that thread too.
    /// </summary>
    void ProcessManEnter(byte[] dataBytes, int offset)
    {
        int NewManID = 0;
        NewManID = BitConverter.ToInt32(dataBytes, offset);
        NewManID = IPAddress.NetworkToHostOrder(NewManID);
        offset += 4;

        if (m_ManEnter!=null)
        {
            m_ManEnter(NewManID,true);
        }
    }

    void ProcessManLeave(byte[] dataBytes, int offset)
    {
        int leavePlayerID = 0;
        leavePlayerID = BitConverter.ToInt32(dataBytes, offset);
        leavePlayerID = IPAddress.NetworkToHostOrder(leavePlayerID);
        offset += 4;

        // A leave is sent through the same callback as an enter, with false as the second
        // argument.
        if (m_ManEnter != null)
        {
            m_ManEnter(leavePlayerID, false);
        }
    }
    /// <summary>
    /// 进入某个人的观测范围
    /// </summary>
    void ProcessManEnter(int NewManID)
    {
        Debug.Log(m_ManEnter == null);
        if (m_ManEnter != null)
        {
            m_ManEnter(NewManID, true);
        }
    }

    public void PushManEnter(System.Action<int, bool> EnterCallBack)
    {
        m_ManEnter = EnterCallBack;
    }

    /// <summary>
    /// 将当前展示区域的玩家与活动数据传回给界面
    /// </summary>
    /// <param name="CallBack"></param>
    public void PushCurrentActionMan(System.Action<int, int> CallBack)
    {
        m_CurrentAction = CallBack;
    }

    /// <summary>
    /// Reads the room snapshot described at the EnterRoomResponse check: every player already
    /// present, the two activity IDs, then this client's stage index.
    /// </summary>
    void ProcessEnterRoom(byte[] dataBytes, int offset)
    {
        short count = 0;
        count = BitConverter.ToInt16(dataBytes, offset);
        count = IPAddress.NetworkToHostOrder(count);
        offset += 2;
        // Each player already in the room is reported as if they had just entered.
        for (int i = 0; i < count; i++)
        {
            int NewManID = 0;
            NewManID = BitConverter.ToInt32(dataBytes, offset);
            NewManID = IPAddress.NetworkToHostOrder(NewManID);
            offset = offset + 4;
            ProcessManEnter(NewManID);
        }

        int activityID = 0;
        int backupID = 0;
        activityID = BitConverter.ToInt32(dataBytes, offset);
        activityID = IPAddress.NetworkToHostOrder(activityID);
        offset += 4;
        backupID = BitConverter.ToInt32(dataBytes, offset);
        backupID = IPAddress.NetworkToHostOrder(backupID);
        offset += 4;

        // Called on the socket thread, before MyIndex is read.
        if (m_CurrentAction!=null)
        {
            m_CurrentAction(activityID,backupID);
        }

        MyIndex = BitConverter.ToInt16(dataBytes, offset);
        MyIndex = IPAddress.NetworkToHostOrder(MyIndex);
        offset += 2;
        // Both flags are read by FixedUpdate: one starts WaitForUpStage, the other requests chat
        // history once RoomScene is loaded.
        bGetMyStage = true;
        // Makes FixedUpdate run the callback stored by SendEnterRoom, which is EnterRoom when the
        // enter came from a public-key packet.
        CheckCallBack();

        //在这里拉取历史聊天记录
        bGetChatList = true;
    }

    #region TheWaitLogic

    /// <summary>
    /// Waits one frame at a time until both UpStageController and SendChatController report ready,
    /// then passes MyIndex to the stage callback.
    /// </summary>
    private IEnumerator WaitForUpStage()
    {
        
        bGetMyStage = false;
        while (!UpStageController.bReady || !SendChatController.bReady)
        {
            yield return null;
        }
        // An index of 0 is not reported.
        if (MyIndex > 0 && UpStageCallBack != null)
        {
            UpStageCallBack(MyIndex);
        }

    }
    void CheckCallBack()
    {
        bCallBack = true;
    }
    #endregion


    /// <summary>
    /// Decodes one chat message whose body starts at offset and is totalLen bytes long. The content
    /// is whatever is left after the fixed fields.
    /// </summary>
    void ProcessChatMessage(byte[] dataBytes, int offset,int totalLen)
    {
        int end = offset + totalLen;
        ChatMessage message = new ChatMessage();
        short namelen = 0;
        namelen = BitConverter.ToInt16(dataBytes, offset);
        namelen = IPAddress.NetworkToHostOrder(namelen);
        offset += 2;
        // The name is decoded from namelen bytes of UTF-8; Parser has already checked that they
        // fit inside the body.
        string messageName = Encoding.UTF8.GetString(dataBytes, offset, namelen);
        message.Name = messageName;
        offset += namelen;

        short type = 0;
        type = BitConverter.ToInt16(dataBytes, offset);
        type = IPAddress.NetworkToHostOrder(type);
        offset += 2;
        message.Type = type;

        short flag = 0;
        flag = BitConverter.ToInt16(dataBytes, offset);
        flag = IPAddress.NetworkToHostOrder(flag);
        offset += 2;
        message.Flag = flag;

        int playerID = 0;
        playerID = BitConverter.ToInt32(dataBytes, offset);
        playerID = IPAddress.NetworkToHostOrder(playerID);
        offset += 4;
        message.FromID = playerID;

        int timeStamp = 0;
        timeStamp = BitConverter.ToInt32(dataBytes, offset);
        timeStamp = IPAddress.NetworkToHostOrder(timeStamp);
        offset += 4;
        message.TimeStamp = timeStamp;

        // The content length is totalLen - 14 - namelen. For example, a 30-byte body with a 6-byte
        // name leaves 10 bytes of content.
        string content = Encoding.UTF8.GetString(dataBytes, offset, end - offset);
        message.content = content;

        GetChatListCallBack(message);
    }
    /// <summary>
    /// 收到发送消息的返回
    /// </summary>
    void SendSuccess()
    {
        if (ChatCallBack != null)
        {
            ChatCallBack();
        }
    }


    /// <summary>
    /// 上台请求完成的返回
    /// </summary>
    void UpSuccess(byte[] dataBytes, int offset)
    {
       

        // Only the first 4 bytes of the body are read.
        int result = 0;
        result = BitConverter.ToInt32(dataBytes, offset);
        result = IPAddress.NetworkToHostOrder(result);
        if (UpStageCallBack != null)
        {
            UpStageCallBack(result);
        }
        
    }
    /// <summary>
    /// 轮到你上台了
    /// </summary>
    void YourTurn()
    {
        SendReadyRequest();
      
    }


    /// <summary>
    /// 更换形象广播
    /// </summary>
    /// <param name="dataBytes"></param>
    /// <param name="offset"></param>
    void ChangeMan(byte[] dataBytes, int offset)
    {
        // Reads the fields in the order given at the ChangeManResponse check. The nine avatar
        // parts go into a dictionary keyed by the ItemType names.
        int PlayerID = 0;
        int sex = 0;
        Dictionary<string, int> aviateDic = new Dictionary<string, int>();
        
        PlayerID = BitConverter.ToInt32(dataBytes, offset);
        PlayerID = IPAddress.NetworkToHostOrder(PlayerID);
        offset += 4;
        sex = BitConverter.ToInt32(dataBytes, offset);
        sex = IPAddress.NetworkToHostOrder(sex);
        offset += 4;
        
        int face = BitConverter.ToInt32(dataBytes, offset);
        face = IPAddress.NetworkToHostOrder(face);
        aviateDic.Add(ItemType.Face.ToString(), face);
        offset += 4;
        int hair = BitConverter.ToInt32(dataBytes, offset);
        hair = IPAddress.NetworkToHostOrder(hair);
        aviateDic.Add(ItemType.Hair.ToString(), hair);
        offset += 4;
        int mustache = BitConverter.ToInt32(dataBytes, offset);
        mustache = IPAddress.NetworkToHostOrder(mustache);
        aviateDic.Add(ItemType.Mustache.ToString(), mustache);
        offset += 4;
        int hat = BitConverter.ToInt32(dataBytes, offset);
        hat = IPAddress.NetworkToHostOrder(hat);
        aviateDic.Add(ItemType.Hat.ToString(), hat);
        offset += 4;
        int glasses = BitConverter.ToInt32(dataBytes, offset);
        glasses = IPAddress.NetworkToHostOrder(glasses);
        aviateDic.Add(ItemType.Glasses.ToString(), glasses);
        offset += 4;
        int clothes = BitConverter.ToInt32(dataBytes, offset);
        clothes = IPAddress.NetworkToHostOrder(clothes);
        aviateDic.Add(ItemType.Clothes.ToString(), clothes);
        offset += 4;
        int pants = BitConverter.ToInt32(dataBytes, offset);
        pants = IPAddress.NetworkToHostOrder(pants);
        aviateDic.Add(ItemType.Pants.ToString(), pants);
        offset += 4;
        int dress = BitConverter.ToInt32(dataBytes, offset);
        dress = IPAddress.NetworkToHostOrder(dress);
        aviateDic.Add(ItemType.Dress.ToString(), dress);
        offset += 4;
        int suit = BitConverter.ToInt32(dataBytes, offset);
        suit = IPAddress.NetworkToHostOrder(suit);
        aviateDic.Add(ItemType.Suit.ToString(), suit);
        offset += 4;

        // The last field is a 2-byte ready state, which makes up the final 2 of the 46 bytes.
        short readyState = 0;
        readyState = BitConverter.ToInt16(dataBytes, offset);
        readyState = IPAddress.NetworkToHostOrder(readyState);
        offset += 2;

        if (ChangeCallBack != null)
        {
            ChangeCallBack(PlayerID, sex, aviateDic, readyState);
        }
    }
    /// <summary>
    /// The only place that adds to m_TaskList, which RoomProcess takes from on the main thread.
    /// </summary>
    void AddTask(short task)
    {
        lock (m_TaskList)
        {
            m_TaskList.Add(task);
        }
    }


    /// <summary>
    /// 计算hash 值
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="offset"></param>
    /// <param name="datalen"></param>
    /// <returns></returns>
    private byte[] CalHash(byte[] bytes, int offset, short datalen)
    {
        // The 4-byte key is read big-endian and turned into decimal text before privateKey is
        // appended.
        int key = 0;
        key = BitConverter.ToInt32(bytes, offset);
        key = IPAddress.NetworkToHostOrder(key);
        string tmp = key.ToString();
        tmp += privateKey;
        MD5 md5 = new MD5CryptoServiceProvider();
        // The text is encoded with Encoding.Default, which depends on the platform.
        byte[] md5Hash = md5.ComputeHash(Encoding.Default.GetBytes(tmp));
        string sBuilder = string.Empty;
        foreach (var item in md5Hash)
        {
            // Each hash byte becomes two lowercase hex digits, so the 16-byte MD5 becomes 32
            // characters and 32 ASCII bytes.
            sBuilder += item.ToString("x2");
        }
        sBuilder = sBuilder.ToLower();

        return Encoding.ASCII.GetBytes(sBuilder);
    }

    /// <summary>
    /// 进入房间
    /// </summary>
    /// <param name="data"></param>
    public void SendEnterRoom(byte[] data, System.Action CallBack)
    {
        // Stored here and run on the main thread once ProcessEnterRoom calls CheckCallBack.
        m_callBack = CallBack;

        string Nickname = DataManager.player.GetNickname();
        byte[] nickname = Encoding.UTF8.GetBytes(Nickname);
        short nicknameLen =IPAddress.HostToNetworkOrder( (short)(nickname.Length));
        byte[] NickLen = BitConverter.GetBytes(nicknameLen);

        int playerID = IPAddress.HostToNetworkOrder(m_PlayerID);
        byte[] Ppackage_playerID = BitConverter.GetBytes(playerID);
        int roomID = IPAddress.HostToNetworkOrder(m_RoomID);
        byte[] Ppackage_roomID = BitConverter.GetBytes(roomID);

        // The body is nickname length (2), nickname (UTF-8), player ID (4), room ID (4) and the
        // hash bytes. For example, a 6-byte nickname and a 32-byte hash give 48 bytes.
        byte[] package = new byte[Ppackage_playerID.Length + Ppackage_roomID.Length + data.Length + nickname.Length + NickLen.Length];

        int offset = 0;
        NickLen.CopyTo(package, offset);
        offset += NickLen.Length;
        nickname.CopyTo(package, offset);
        offset += nickname.Length;
        Ppackage_playerID.CopyTo(package, offset);
        offset += Ppackage_playerID.Length;
        Ppackage_roomID.CopyTo(package, offset);
        offset += Ppackage_roomID.Length;
        data.CopyTo(package, offset);
        offset += data.Length;

        SendRequest(package, EnterRoomRequest);
    }
    /// <summary>
    /// 发送聊天记录
    /// </summary>
    /// <param name="IdList">与你说话的人的playerId</param>
    /// <param name="content">需要发送的聊天内容</param>
    /// <param name="type">消息类型 1：消息（文本）2：图片3：语音</param>
    public void SendChat(List<int> IdList, string content, short type, System.Action CallBack)
    {
        // Runs when the server sends SendChatResponse; a later call replaces it.
        ChatCallBack = CallBack;
        int offset = 0;
        // The body is the recipient count (2), the recipient IDs (4 each), the type (2) and the
        // UTF-8 content. For example, two IDs and "hi" give 2 + 8 + 2 + 2 = 14 bytes.
        short count = (short)IdList.Count;
        byte[] ppackage_count = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(count));
        
        byte[] contentBytes = Encoding.UTF8.GetBytes(content);
      
        byte[] Ppackage_type = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(type));
        
        byte[] package = new byte[ppackage_count.Length + count * 4 + contentBytes.Length + Ppackage_type.Length];
        ppackage_count.CopyTo(package, offset);
        offset += ppackage_count.Length;
        for (int i = 0; i < count; i++)
        {
            byte[] ppackage_player = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(IdList[i]));
            ppackage_player.CopyTo(package, offset);
            offset += ppackage_player.Length;
        }
       
        // The type goes after the ID list and before the content, which takes up the rest of the
        // body.
        Ppackage_type.CopyTo(package, offset);
        offset += Ppackage_type.Length;
        contentBytes.CopyTo(package, offset);

        SendRequest(package, SendChatRequest);
    }
    /// <summary>
    /// 发送”我要上台“请求
    /// </summary>
    public void SendUpRequest(int ActionID)
    {
        // The body is the player ID followed by the action ID, 4 big-endian bytes each.
        int playerID = IPAddress.HostToNetworkOrder(m_PlayerID);
        byte[] Ppackage_playerID = BitConverter.GetBytes(playerID);
        int actionid = IPAddress.HostToNetworkOrder(ActionID);
        byte[] Ppackage_actionID = BitConverter.GetBytes(actionid);

        byte[] package = new byte[Ppackage_playerID.Length + Ppackage_actionID.Length];
        Ppackage_playerID.CopyTo(package, 0);
        Ppackage_actionID.CopyTo(package, Ppackage_playerID.Length);
        SendRequest(package, UpRequest);
    }
    /// <summary>
    /// 发送 “我已经演示完毕”请求～～
    /// </summary>
    public void SendShowOverRequest()
    {
        // The body is this client's 4-byte player ID.
        int playerID = IPAddress.HostToNetworkOrder(m_PlayerID);
        byte[] Ppackage_playerID = BitConverter.GetBytes(playerID);

        byte[] package = new byte[Ppackage_playerID.Length];
        Ppackage_playerID.CopyTo(package, 0);
        SendRequest(package, ShowOverRequest);
    }
    /// <summary>
    /// 发送 “轮到我演示”请求
    /// </summary>
    public void SendReadyRequest( )
    {

        // The player ID field is always sent as 0. After it come nine avatar IDs and a 2-byte
        // gender, 10 × 4 + 2 = 42 bytes.
        int PlayerID = IPAddress.HostToNetworkOrder(0);
        byte[] Ppackage_PlayerID = BitConverter.GetBytes(PlayerID);
        int face = IPAddress.HostToNetworkOrder(DataManager.player.GetAvatarID("Face"));
        byte[] Ppackage_face = BitConverter.GetBytes(face);
        int hair = IPAddress.HostToNetworkOrder(DataManager.player.GetAvatarID("Hair"));
        byte[] Ppackage_hair = BitConverter.GetBytes(hair);
        int mustache = IPAddress.HostToNetworkOrder(DataManager.player.GetAvatarID("Mustache"));
        byte[] Ppackage_mustache = BitConverter.GetBytes(mustache);
        int hat = IPAddress.HostToNetworkOrder(DataManager.player.GetAvatarID("Hat"));
        byte[] Ppackage_hat = BitConverter.GetBytes(hat);
        int glasses = IPAddress.HostToNetworkOrder(DataManager.player.GetAvatarID("Glasses"));
        byte[] Ppackage_glasses = BitConverter.GetBytes(glasses);
        int clothes = IPAddress.HostToNetworkOrder(DataManager.player.GetAvatarID("Clothes"));
        byte[] Ppackage_clothes = BitConverter.GetBytes(clothes);
        int pants = IPAddress.HostToNetworkOrder(DataManager.player.GetAvatarID("Pants"));
        byte[] Ppackage_pants = BitConverter.GetBytes(pants);
        int dress = IPAddress.HostToNetworkOrder(DataManager.player.GetAvatarID("Dress"));
        byte[] Ppackage_dress = BitConverter.GetBytes(dress);
        int suit = IPAddress.HostToNetworkOrder(DataManager.player.GetAvatarID("Suit"));
        byte[] Ppackage_suit = BitConverter.GetBytes(suit);
        short gender = IPAddress.HostToNetworkOrder( (short)DataManager.player.GetGender());
        byte[] Ppackage_gender = BitConverter.GetBytes(gender);


        // 42 bytes, which matches the fields copied below.
        byte[] package = new byte[42];
        int offset = 0;
        Ppackage_PlayerID.CopyTo(package, offset);
        offset += 4;
        Ppackage_face.CopyTo(package, offset);
        offset += 4;
        Ppackage_hair.CopyTo(package, offset);
        offset += 4;
        Ppackage_mustache.CopyTo(package, offset);
        offset += 4;
        Ppackage_hat.CopyTo(package, offset);
        offset += 4;
        Ppackage_glasses.CopyTo(package, offset);
        offset += 4;
        Ppackage_clothes.CopyTo(package, offset);
        offset += 4;
        Ppackage_pants.CopyTo(package, offset);
        offset += 4;
        Ppackage_dress.CopyTo(package, offset);
        offset += 4;
        Ppackage_suit.CopyTo(package, offset);
        offset += 4;
        Ppackage_gender.CopyTo(package, offset);
        offset += 2;
        SendRequest(package,ReadyRequest);
    }

    /// <summary>构造玩家ID列表的数据包</summary>
    /// <param name="ToPlayerID">玩家ID列表</param>
    public void SendMessage(List<int> ToPlayerID)
    {
        // Builds a 2-byte count followed by 4 bytes per ID, in big-endian order. For example,
        // three IDs give 14 bytes.
        short count = (short)ToPlayerID.Count;
        byte[] list = new byte[count * 4 + 2];
        short tmp = IPAddress.HostToNetworkOrder(count);
        byte[] count_bytes = BitConverter.GetBytes(tmp);
        count_bytes.CopyTo(list, 0);
        for (int i = 0; i < count; i++)
        {
            int tmp_id = IPAddress.HostToNetworkOrder(ToPlayerID[i]);
            byte[] trueID = BitConverter.GetBytes(tmp_id);
            trueID.CopyTo(list, 2 + 4 * i);
        }
    }

    /// <summary>
    /// Runs on the socket thread when the server signals the start of a show.
    /// </summary>
    void StartShow()
    {
        if (TurnCallBack != null)
        {
            TurnCallBack();
        }
    }


    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
        try
        {
            // Any exception from Close during shutdown is logged as a warning instead of being
            // thrown.
            Close();
        }
        catch (Exception e)
        {
            Debug.LogWarning("mThread.Abort: " + e);
        }
    }



    /// <summary>
    /// 接收到玩家ID，或者丢失玩家ID
    /// </summary>
    /// <param name="PlayerID"></param>
    /// <param name="bEnter"></param>
    void ReceivePlayerID(int PlayerID, bool bEnter)
    {
        //非自己发送的进入/离开指令
        bool IsMember = StageSettingCtrl.StageMembers.Contains(PlayerID);
        // Keeps StageSettingCtrl.StageMembers in step with the server's enter and leave notices.
        // It can run on the socket thread, because Parser calls it through m_ManEnter.
        Debug.Log(IsMember.ToString() + PlayerID);
        // A player is removed on leave only if listed, and added on enter only if not listed, so
        // repeated notices do not create duplicates.
        if (!bEnter&&IsMember)
        {
            StageSettingCtrl.StageMembers.Remove(PlayerID);
            Debug.Log("Remove" + PlayerID);
        }
        else if (bEnter && !IsMember)
        {
            // The local player is never added to the list.
            if (PlayerID != DataManager.player.GetPlayerID())
            {
                StageSettingCtrl.StageMembers.Add(PlayerID);
            }
            Debug.Log("Add" + PlayerID);
        }
    }
}
