/*
 * Keeps one TCP connection to a chat-wall server on a background thread and passes received text
 * to the Unity side through a locked queue. ConnectToServer stores the target and the callback,
 * then starts a receive thread, which connects and loops on Rev, and a heartbeat thread that sends
 * a ping every 30 seconds while the socket is connected. The first text received is answered as a
 * login challenge: CalKey hashes it with a stored key, and SendKey returns the hex digest after
 * the player ID. Later text is split on ':' and queued with a type code. ChatWallProcess takes one
 * queued item per call and runs the callback on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;


using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


using UnityEngine;
/// <summary>
/// type codes: -1 disconnect, 0 plain message, 1/2/4 the parts of CMD_remind, 2 CMD_online, 3
/// CMD_end.
/// </summary>
public delegate void ChatCallback(string data,int type);

public class ChatWallManager : MonoBehaviour {

    /// <summary>
    /// FIFO of (text, type) shared by the socket thread and ChatWallProcess; every access is under
    /// a lock on it.
    /// </summary>
    private List<KeyValuePair<string, int>> TaskDictionary = new List<KeyValuePair<string, int>>();
    private string m_ServerHost = string.Empty;

    private Socket mSocket;
    private Thread mHeartThread;
	private Thread mThread;
	private int m_ServerPort;
	private int m_OfferSet;
    private int mPlayerID;
	/// <summary>
	/// One Receive reads at most 2048 bytes, and each read is parsed as one message.
	/// </summary>
	byte[] RevBuff = new byte[2048];
    /// <summary>
    /// Kept across reads so a UTF-8 character split over two reads is completed on the next one;
    /// reset on each Connect.
    /// </summary>
    Decoder RevDecoder = Encoding.UTF8.GetDecoder();
    
    string ReturnString;
    private string PriKey = "CHATWALL_PRIVATE_KEY";
    int ErrorCode;
    ChatCallback mChatCallback;
    /// <summary>
    /// True until the first text is answered with a key; set true again on connect and when the
    /// receive loop ends.
    /// </summary>
    private bool isLogin = true;
    /// <summary>
    /// Ends the heartbeat loop when set.
    /// </summary>
    private bool isClose = true;
    private static ChatWallManager instance;
    public static ChatWallManager Instance
    {
        get
    {
        return instance;
    }
    }
    public void ConnectToServer(int PlayerID,string address, int port,ChatCallback mchat) {
        TaskDictionary.Clear();
        mPlayerID = PlayerID;
        mChatCallback = mchat;
        m_ServerHost = address;
        m_ServerPort = port;
        mThread = new Thread(SocketThread);
        isLogin = true;
        isClose = false;
        mThread.IsBackground = true;
        mThread.Start();
        mHeartThread = new Thread(HeartThread);
        mHeartThread.Start();
    }
    /// <summary>
    /// Sleeps before the first check, so the first ping goes 30 s after start; it exits once the
    /// socket is gone or disconnected.
    /// </summary>
    private void HeartThread() {
        while (!isClose)
        {
            System.Threading.Thread.Sleep(30000);
            if(mSocket !=null&&mSocket.Connected)
                SendRequest("CMD_ping");
            else
            {
                break;
            }
        }

    }
    /// <summary>
    /// Connects only when no socket exists; a failed connect queues a disconnect item and closes.
    /// </summary>
    private void SocketThread() {
        if (mSocket == null )
		{
            if (!Connect())
            {
                AddTask("网络连接已中断", -1);
                Close();
                return;
            }
		}

        // Reads until Rev fails, then closes and clears the socket, queues a disconnect item and
        // resets isLogin for the next login.
        while (mSocket != null && mSocket.Connected)
        {
            if (!Rev())
            {
                if (mSocket != null)
                    mSocket.Close();
                mSocket = null;
                break;
            }
            else
            {

            }
        }
        AddTask("网络连接已中断", -1);
        isLogin = true;
	}

    /// <summary>
    /// Uses the host as a literal IP when it parses, otherwise the first IPv4 address from DNS,
    /// then connects with blocking calls. Any failure closes and nulls the socket and returns
    /// false.
    /// </summary>
    private bool Connect() {
		Debug.Log("开始连接~~  IP:" + m_ServerHost + " 端口：" + m_ServerPort );
		m_OfferSet = 0;
        RevDecoder.Reset();
        mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        System.Net.IPAddress resolvedAddress;
		try{
            IPAddress tmpAddress;
            if (IPAddress.TryParse(m_ServerHost, out tmpAddress))
                resolvedAddress = tmpAddress;
            else
                resolvedAddress = Dns.GetHostAddresses(m_ServerHost, AddressFamily.InterNetwork)[0];
        } 
		catch(Exception e)
		{
            mSocket.Close();
			mSocket = null;
			Debug.LogError(e.ToString());
			return false;
		}
        System.Net.IPEndPoint ipe = new System.Net.IPEndPoint(resolvedAddress, m_ServerPort);

        try
        {
            mSocket.Connect(ipe);
            Debug.Log(" Connect Success IP: " + resolvedAddress + " Port : " + m_ServerPort);

        }
		catch(Exception e)
		{
			mSocket.Close();
			mSocket = null;
			Debug.LogError(e.ToString());
			return false;
		}
		return mSocket.Connected;
	}

	private bool Rev() {

		try {
            if (!mSocket.Connected)
            {
                return false;
            }

            int rec = mSocket.Receive(RevBuff);
            Debug.Log("receive "+rec);
            // Receive returns 0 when the peer has closed the connection.
            if (rec <= 0)//0代表断开连接
            {
                return false;
            }
            Paser(RevBuff, rec);
            return true;
			
		}
		catch(Exception e)
		{
			Debug.LogWarning("Failed to clientSocket error: " + e);
			return false;
		}
	}


    /// <summary>
    /// Takes at most one item per call, so items reach the callback in arrival order, one per call.
    /// </summary>
    public void ChatWallProcess()
    {

        lock (TaskDictionary)
        {
            if (TaskDictionary.Count > 0)
            {
                if (mChatCallback != null)
                    mChatCallback(TaskDictionary[0].Key, TaskDictionary[0].Value);

                TaskDictionary.RemoveAt(0);
            }
        }
    }
    void AddTask(string data, int type)
    {
        lock (TaskDictionary)
        {
            TaskDictionary.Add(new KeyValuePair<string, int>(data, type));
        }
    }
    /// <summary>
    /// Starts an asynchronous send and waits up to 5000 ms for it. If it times out, the socket is
    /// closed.
    /// </summary>
    public void SendRequest(string data)
    {
        byte[] msg = System.Text.Encoding.UTF8.GetBytes(data);
        Debug.Log("发送弹幕："+data);
        if (mSocket != null && mSocket.Connected)
        {
            IAsyncResult result = mSocket.BeginSend(msg, 0, msg.Length, SocketFlags.None, new AsyncCallback(MyCallBack), mSocket);
            bool success = result.AsyncWaitHandle.WaitOne(5000, true);
            if (!success)
            {
                mSocket.Close();
                Debug.Log("Send Time Out");
            }
        }
        
    }
    /// <summary>
    /// Sends the player ID, a comma, then the key bytes; for player 42 the payload is "42," and
    /// then the 32 hex characters.
    /// </summary>
    private void SendKey(byte[] key)
    {
        if (mSocket.Connected)
        {
            string playerid = mPlayerID.ToString() + ",";
            byte[] PlayerIDHead = System.Text.Encoding.UTF8.GetBytes(playerid);
            byte[] NewKey = new byte[key.Length + PlayerIDHead.Length];
            PlayerIDHead.CopyTo(NewKey, 0);
            key.CopyTo(NewKey, PlayerIDHead.Length);
            if (mSocket.Connected)
            {
                IAsyncResult result = mSocket.BeginSend(NewKey, 0, NewKey.Length, SocketFlags.None, new AsyncCallback(MyCallBack), mSocket);
                bool success = result.AsyncWaitHandle.WaitOne(5000, true);
                if (!success)
                {
                    mSocket.Close();
                    Debug.Log("Send Time Out");
                }
            }
        }
    }
   
    private void Paser(byte[] bytes, int length)
    {
        char[] chars = new char[RevDecoder.GetCharCount(bytes, 0, length)];
        RevDecoder.GetChars(bytes, 0, length, chars, 0);
        ReturnString = new string(chars);
        Debug.Log("收到 ：" + ReturnString);
        if (isLogin)
        {
            SendKey(CalKey(ReturnString));
            isLogin = false;
        }
        else
        {
            // Only the text between the first and second ':' is kept, so "CMD_online:15" queues
            // ("15", 2).
            string[] s = ReturnString.Split(':');

            if (s[0] == "CMD_remind")
            {
                CalTime(s[1]);
            }
            else if (s[0] == "CMD_end")
            {
                AddTask(s[1], 3);
            }
            else if (s[0] == "CMD_online")
            {
                AddTask(s[1], 2);
            }
            else
                AddTask(ReturnString, 0);
        }


    }
    /// <summary>
    /// Expects three comma-separated parts and queues them in order as types 1, 2 and 4.
    /// </summary>
    private void CalTime(string TimeAndNum)
    {
        string[] Data = TimeAndNum.Split(',');
        AddTask(Data[0], 1);
        AddTask(Data[1], 2);
        AddTask(Data[2], 4);
    }
	/// <summary>
	/// MD5 of the challenge joined with PriKey as UTF-8, written as 32 lowercase hex characters and
	/// returned as ASCII bytes.
	/// </summary>
	private byte[] CalKey(string PubK){
		MD5 MD5Cal = new MD5CryptoServiceProvider();
		string TmpKey = PubK+PriKey;
		byte []Key = MD5Cal.ComputeHash(System.Text.Encoding.UTF8.GetBytes(TmpKey));
		string TmpMD5 = string.Empty;
		for(int i = 0;i < Key.Length;i++){
			TmpMD5+=Key[i].ToString("x2");
		}
		 
        return System.Text.Encoding.ASCII.GetBytes(TmpMD5);
	}
	


	private void OnApplicationQuit()
	{
		Debug.Log ("OnApplicationQuit");
        if (mSocket != null && mSocket.Connected)
		{
			mSocket.Close();
			mSocket = null;
		}
		try
		{
			if(mThread != null)
			{
				mThread.Abort();
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("mThread.Abort: " + e);
		}
    }
    /// <summary>
    /// Send completion is awaited through the wait handle in the senders, so this callback does
    /// nothing.
    /// </summary>
    private void MyCallBack(IAsyncResult ar)
    {
    }
    // Use this for initialization
    void Start() {
        
    }
    /// <summary>
    /// Keeps one instance; a later duplicate destroys its whole GameObject.
    /// </summary>
    void Awake() { 
        if(instance != null && instance != this)
        {
            
            Destroy(this.gameObject);
            return;
        }
         instance=this;
    }
	
	/// <summary>
	/// Sets isClose only when an open socket was closed; the receive thread is aborted either way.
	/// </summary>
	public void Close () {
        if (mSocket != null && mSocket.Connected)
        {
            mSocket.Close();
            mSocket = null;
            isClose = true;
        }
        try
        {
            if (mThread != null)
            {
                mThread.Abort();
            }
        }
        catch (Exception e)
        {
            Debug.Log("mThread.Abort: " + e);
        }
    }

   
}
