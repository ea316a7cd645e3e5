/*
 * A single object kept across scene loads that holds data the screens share, switches scenes with
 * an optional transition prefab, slides panels in and out with iTween, shows a timed tip and a
 * confirm box, downloads textures, and keeps each player's private chat history and conversation
 * list as XML files under persistentDataPath. Awake must run before other scripts use Instance,
 * and it also fills the behaviour table that PlayerAnimCtrl reads. Every chat edit rereads the
 * conversation list from disk, changes it and writes the whole file back. Panel moves share one
 * counter, so a newer move stops the hide that an older one scheduled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

//全局控制：场景切换、面板移动、提示、聊天记录、各界面共享数据
public class AppController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. Because this object is kept with DontDestroyOnLoad, any later
    /// AppController that wakes finds Instance taken and destroys itself.
    /// </summary>
    public static AppController Instance;

    /// <summary>
    /// Both names are set by LoadLevel before anything else happens: the scene being left and the
    /// scene asked for.
    /// </summary>
    public static string LastLevelName = string.Empty;
    public static string NextLevelName = string.Empty;
    /// <summary>
    /// Set to true by GetUrl when it finishes, on both of its paths.
    /// </summary>
    public static bool NetworkReady = false;
    public static int CurrentChannel = 1;   //渠道号

    #region Inspector
    public GameObject TransitionPrefab;     //过场动画（根节点 TransitionController）
    public UILabel TipsLabel;               //提示文字，本物体的子物体
    public ConfirmTip ConfirmBox;           //确认框，本物体的子物体
    /// <summary>
    /// Seconds a tip stays visible. ShowTips restarts this count for every new text.
    /// </summary>
    public float TipsTime = 2f;
    #endregion

    #region 共享数据
    public List<UserCardData> UserCardDataList = new List<UserCardData>();
    public List<UserCardData> SearchResultList = new List<UserCardData>();
    public List<string> SearchNameList = new List<string>();
    public List<UserCardData> _FollowList = new List<UserCardData>();
    public List<UserCardData> _BlackList = new List<UserCardData>();
    public List<UserCardData> StagePlayerCard = new List<UserCardData>();
    public List<UserCardData> StageMembersCard = new List<UserCardData>();
    public List<UserCardData> CardModelList = new List<UserCardData>();
    public List<FollowInfo> FollowList = new List<FollowInfo>();
    public List<FollowInfo> FansList = new List<FollowInfo>();
    public List<FollowInfo> BlackList = new List<FollowInfo>();
    public List<ChatRoom> MyStages = new List<ChatRoom>();
    public UserCardData ChatPlayer;
    public int ChatPlayerID;

    public Dictionary<int, BehaviorInfo> BehaviorDictionary = new Dictionary<int, BehaviorInfo>();
    public Dictionary<string, string> ConstellationDic = new Dictionary<string, string>
    {
        { "Aries", "白羊座" }, { "Taurus", "金牛座" }, { "Gemini", "双子座" }, { "Cancer", "巨蟹座" },
        { "Leo", "狮子座" }, { "Virgo", "处女座" }, { "Libra", "天秤座" }, { "Scorpio", "天蝎座" },
        { "Sagittarius", "人马座" }, { "Capricorn", "摩羯座" }, { "Aquarius", "宝瓶座" }, { "Pisces", "双鱼座" }
    };
    public Dictionary<int, MessageInfo> ChatMessageInfos = new Dictionary<int, MessageInfo>();

    public List<int> Bind = new List<int>();
    public string PhoneNum = string.Empty;
    public bool CanGetMoney;
    public string Followstate = string.Empty;
    public string CurCardType = "Hot";
    public int TalvoToShowCard;     //0随便看看 1搜索 2好友 4舞台聊天头像 5舞台成员
    public int ChatFromTalvoTo;
    public int TalvoToIndex;
    public int SearchIndex;
    public int FollowIndex;
    public bool CanFindMorePeople = true;

    public string RoomHost = string.Empty;
    public int RoomPort;
    public GameObject MainRoadMark;
    public bool bSame;
    public bool TexLoaded = true;
    #endregion

    private Vector3 TipsPos;
    /// <summary>
    /// Maps each panel to the number of its latest move. HidePanel compares against this number to
    /// tell whether it is still the newest move.
    /// </summary>
    private Dictionary<GameObject, int> MoveVersion = new Dictionary<GameObject, int>();
    /// <summary>
    /// One counter for all panels, so every move gets a number no other move has.
    /// </summary>
    private int MoveCount;

    void Awake()
    {
        // The early return after Destroy keeps the duplicate from replacing Instance or hiding the
        // live tip label.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Remembered so that ShowTips(text) puts the tip back at its scene position after a call
        // that passed some other position.
        TipsPos = TipsLabel.transform.localPosition;
        TipsLabel.gameObject.SetActive(false);
        ConfirmBox.gameObject.SetActive(false);
        // Runs once per app life, because only the surviving instance gets here.
        LoadBehavior();
    }

    #region 场景切换
    //playTransition = 播放过场动画, waitForTex = 过场等待贴图加载完成
    public static void LoadLevel(string name, bool playTransition = false, bool waitForTex = false)
    {
        LastLevelName = Application.loadedLevelName;
        NextLevelName = name;
        // When there is no instance or no prefab, the scene loads at once and waitForTex has no
        // effect.
        if (playTransition && Instance != null && Instance.TransitionPrefab != null)
        {
            TransitionController.waitForTex = waitForTex;
            if (waitForTex)
            {
                // Set back to true at the end of any DownloadTexture, so whatever waits on
                // TexLoaded is released by the next download.
                Instance.TexLoaded = false;
            }
            Instantiate(Instance.TransitionPrefab);
        }
        else
        {
            Application.LoadLevel(name);
        }
    }

    //读取服务器地址
    public IEnumerator GetUrl()
    {
        // Reads the Server element of the XML text asset. A missing port attribute yields an empty
        // string, and int.Parse throws a FormatException on it.
        TextAsset asset = Resources.Load("ServerAddress") as TextAsset;
        if (asset == null)
        {
            Debug.LogError("ServerAddress not found.");
        }
        else
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(asset.text);
            XmlElement server = (XmlElement)xml.SelectSingleNode("Root/Server");
            NetworkManager.ServerIP = server.GetAttribute("HttpUrl");
            TCPManager.m_ServerHost = server.GetAttribute("PushHost");
            TCPManager.m_ServerPort = int.Parse(server.GetAttribute("PushPort"));
            RoomHost = server.GetAttribute("RoomHost");
            RoomPort = int.Parse(server.GetAttribute("RoomPort"));
            ChatWallController.m_ServerHost = server.GetAttribute("WallHost");
            ChatWallController.m_ServerPort = int.Parse(server.GetAttribute("WallPort"));
        }
        // Reached on both branches, so NetworkReady turns true even when the address file is
        // missing and the server fields were not set.
        bSame = false;
        NetworkReady = true;
        yield break;
    }
    #endregion

    #region 面板移动
    //from 为面板本地坐标，to 为世界坐标（调用者已乘 root 缩放）
    public void WaitMoveInPanel(GameObject panel, Vector3 from, Vector3 to, float time = 0.2f)
    {
        // Taking a new move number makes any hide still pending from an earlier WaitMoveOutPanel
        // on this panel do nothing.
        NextMove(panel);
        panel.SetActive(true);
        panel.transform.localPosition = from;
        iTween.MoveTo(panel, to, time);
    }

    //移出后隐藏
    public void WaitMoveOutPanel(GameObject panel, Vector3 from, Vector3 to, float time = 0.2f)
    {
        // The number is handed to HidePanel, which hides the panel only if no later move has taken
        // over.
        int version = NextMove(panel);
        panel.SetActive(true);
        panel.transform.localPosition = from;
        iTween.MoveTo(panel, to, time);
        // Waits as long as the tween lasts, then hides the panel.
        StartCoroutine(HidePanel(panel, version, time));
    }

    private int NextMove(GameObject panel)
    {
        MoveCount++;
        MoveVersion[panel] = MoveCount;
        return MoveCount;
    }

    IEnumerator HidePanel(GameObject panel, int version, float time)
    {
        yield return new WaitForSeconds(time);
        //期间又被移动过则不隐藏
        int last;
        // Worked case: a move out takes number 3 and a move in takes number 4 before 0.2 s have
        // passed. HidePanel then finds 4, not 3, and leaves the panel shown. The null check covers
        // a panel destroyed while the wait was running.
        if (panel != null && MoveVersion.TryGetValue(panel, out last) && last == version)
        {
            panel.SetActive(false);
            // Removing the entry after hiding keeps the dictionary from growing. Panels that are
            // only ever moved in keep their entries.
            MoveVersion.Remove(panel);
        }
    }
    #endregion

    #region 提示
    public void ShowTips(string text)
    {
        ShowTips(text, TipsPos);
    }

    public void ShowTips(string text, Vector3 pos)
    {
        TipsLabel.text = text;
        TipsLabel.transform.localPosition = pos;
        TipsLabel.gameObject.SetActive(true);
        // StopCoroutine with a name only stops coroutines that were started with that name, which
        // is why HideTips is started by its name. Each new tip gets the full TipsTime.
        StopCoroutine("HideTips");
        StartCoroutine("HideTips");
    }

    IEnumerator HideTips()
    {
        yield return new WaitForSeconds(TipsTime);
        TipsLabel.gameObject.SetActive(false);
    }

    public void ShowConfirmTips(string text, UIEventListener.VoidDelegate onOk, string okText, string cancelText)
    {
        ConfirmBox.NoticeLabel.text = text;
        ConfirmBox.EnterLabel.text = okText;
        ConfirmBox.CancelLabel.text = cancelText;
        // onClick is assigned, not added to, so each call replaces the previous OK handler.
        // Nothing here closes the box on OK; onOk has to call CloseConfirmTips if the box should
        // go away.
        UIEventListener.Get(ConfirmBox.EnterButton).onClick = onOk;
        UIEventListener.Get(ConfirmBox.CancelBtn).onClick = CloseConfirmTips;
        ConfirmBox.gameObject.SetActive(true);
    }

    //go 可以是任意按钮
    public void CloseConfirmTips(GameObject go)
    {
        ConfirmBox.gameObject.SetActive(false);
    }
    #endregion

    #region 贴图
    //kind: 0头像 1舞台小图 2舞台卡片 3舞台背景
    public void LoadTexture(UITexture tex, string id, int kind, int gender = 1)
    {
        // The coroutine runs on this object, which is kept across scenes, so a download started
        // just before a scene change still finishes.
        StartCoroutine(DownloadTexture(tex, id, kind, gender));
    }

    IEnumerator DownloadTexture(UITexture tex, string id, int kind, int gender)
    {
        Texture2D result = null;
        if (!string.IsNullOrEmpty(id))
        {
            // Ids that start with http or file: are used as full URLs. Any other id is treated as
            // a path and appended to DataManager.ImageHost.
            string url = id.StartsWith("http") || id.StartsWith("file:") ? id : DataManager.ImageHost + id;
            WWW www = new WWW(url);
            yield return www;
            if (www.error == null)
            {
                result = www.texture;
            }
            www.Dispose();
        }
        //默认头像
        if (result == null && kind == 0)
        {
            // Only heads (kind 0) fall back to a default image. gender 1 picks the male image; any
            // other value picks the female one.
            result = (Texture2D)Resources.Load(gender == 1 ? "UIPublic_Default_Male" : "UIPublic_Default_Female");
        }
        if (result != null && tex != null)
        {
            tex.mainTexture = result;
        }
        // Set whether the download worked, failed or never started because the id was empty, so
        // any wait on TexLoaded ends in every case.
        TexLoaded = true;
    }

    //截屏并存为 png
    public Texture2D ScreenShot(Rect r, out string path)
    {
        // Math.Max keeps a rect narrower or shorter than one pixel from producing a texture with
        // zero size. ReadPixels copies from the currently active render target.
        Texture2D tex = new Texture2D(Math.Max(1, (int)r.width), Math.Max(1, (int)r.height));
        tex.ReadPixels(r, 0, 0);
        tex.Apply();
        // The name is stamped to the second, so two shots taken in the same second write to the
        // same file.
        path = Application.persistentDataPath + "/TalvoToShot" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return tex;
    }
    #endregion

    #region 字符串
    public static string GetMD5(string str)
    {
        byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(str));
        StringBuilder sb = new StringBuilder();
        foreach (byte b in hash)
        {
            // Writes each byte as two lowercase hex digits, so an MD5 digest of 16 bytes gives a
            // 32-character string.
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }

    //私聊内容传输编码（表情等特殊字符）
    public string TransferString(string str)
    {
        // Percent-encodes everything except unreserved ASCII characters. A space becomes %20, and
        // an emoji becomes its UTF-8 bytes as %XX groups. RollbackTransfer reverses this.
        return Uri.EscapeDataString(str);
    }

    public string RollbackTransfer(string str)
    {
        return Uri.UnescapeDataString(str);
    }
    #endregion

    #region 聊天记录
    //ChatMessage{id}.txt 会话列表, ChatXML{id}.txt 聊天记录
    private string ChatListPath(int id)
    {
        // Both file names carry the player id, so each account on the device has its own
        // conversation list and history.
        return Application.persistentDataPath + "/ChatMessage" + id + ".txt";
    }

    private string ChatHistoryPath(int id)
    {
        return Application.persistentDataPath + "/ChatXML" + id + ".txt";
    }

    private XmlDocument LoadXml(string path)
    {
        // A missing file gives a document with just an empty Root, so callers can append or
        // enumerate without checks. A file that is not valid XML throws.
        XmlDocument xml = new XmlDocument();
        if (File.Exists(path))
        {
            xml.Load(path);
        }
        else
        {
            xml.AppendChild(xml.CreateElement("Root"));
        }
        return xml;
    }

    public void ReadChatMessage()
    {
        // Cleared first so the dictionary matches the file exactly. Changes held only in memory
        // are dropped.
        ChatMessageInfos.Clear();
        XmlDocument xml = LoadXml(ChatListPath(DataManager.player.GetPlayerID()));
        foreach (XmlElement item in xml.DocumentElement.ChildNodes)
        {
            MessageInfo info = new MessageInfo();
            // int.Parse throws if ChatPlayerID, NewNum or Type is missing from an entry.
            info.ChatPlayerID = int.Parse(item.GetAttribute("ChatPlayerID"));
            info.Name = item.GetAttribute("Name");
            info.Time = item.GetAttribute("Time");
            info.Content = item.GetAttribute("Content");
            info.HeadID = item.GetAttribute("HeadID");
            info.NewNum = int.Parse(item.GetAttribute("NewNum"));
            info.Type = int.Parse(item.GetAttribute("Type"));
            // Notice is not stored in the file, so every entry read back has it set to true.
            info.Notice = true;
            // Uses the indexer, so if an id appears twice in the file, the later entry wins.
            ChatMessageInfos[info.ChatPlayerID] = info;
        }
    }

    private void SaveChatMessage()
    {
        // Builds the file again from ChatMessageInfos alone, in the dictionary's enumeration
        // order, and replaces the old file.
        XmlDocument xml = new XmlDocument();
        XmlElement root = xml.CreateElement("Root");
        xml.AppendChild(root);
        foreach (MessageInfo info in ChatMessageInfos.Values)
        {
            XmlElement item = xml.CreateElement("Message");
            item.SetAttribute("ChatPlayerID", info.ChatPlayerID.ToString());
            item.SetAttribute("Name", info.Name);
            item.SetAttribute("Time", info.Time);
            item.SetAttribute("Content", info.Content);
            item.SetAttribute("HeadID", info.HeadID);
            item.SetAttribute("NewNum", info.NewNum.ToString());
            item.SetAttribute("Type", info.Type.ToString());
            root.AppendChild(item);
        }
        xml.Save(ChatListPath(DataManager.player.GetPlayerID()));
    }

    private static int Partner(XmlElement item, int me)
    {
        int from = int.Parse(item.GetAttribute("FromID"));
        // Returns the other side of a message. With me = 5: FromID 5 and ToID 9 gives 9, and
        // FromID 9 and ToID 5 also gives 9.
        return from == me ? int.Parse(item.GetAttribute("ToID")) : from;
    }

    //与某人的聊天记录，旧的在前
    public List<ChatMessagePVP> CheckChatList(int myId, int otherId)
    {
        string path = ChatHistoryPath(myId);
        if (!File.Exists(path))
        {
            // Returns null when there is no history file at all, but an empty list when the file
            // exists and holds no messages with otherId.
            return null;
        }
        List<ChatMessagePVP> list = new List<ChatMessagePVP>();
        // Messages are appended to the file as they arrive, so file order is oldest first.
        foreach (XmlElement item in LoadXml(path).DocumentElement.ChildNodes)
        {
            if (Partner(item, myId) != otherId)
            {
                continue;
            }
            ChatMessagePVP chat = new ChatMessagePVP();
            chat.FromID = int.Parse(item.GetAttribute("FromID"));
            chat.ToID = int.Parse(item.GetAttribute("ToID"));
            chat.Name = item.GetAttribute("Name");
            chat.Content = item.GetAttribute("Content");
            chat.ActionID = int.Parse(item.GetAttribute("ActionID"));
            chat.GiftID = int.Parse(item.GetAttribute("GiftID"));
            chat.SendTime = item.GetAttribute("SendTime");
            list.Add(chat);
        }
        return list;
    }

    //name/headID 为聊天对象的
    public void AddChat(int fromID, int toID, string name, string content, string headID, int actionID, int giftID, bool received, int type, string sendTime = "")
    {
        int me = DataManager.player.GetPlayerID();
        int other = fromID == me ? toID : fromID;
        if (string.IsNullOrEmpty(sendTime))
        {
            // Formatted with the invariant culture, so the stored time keeps the same layout on
            // any device locale.
            sendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        string path = ChatHistoryPath(me);
        // Each message loads and saves the whole history file.
        XmlDocument xml = LoadXml(path);
        XmlElement item = xml.CreateElement("Chat");
        item.SetAttribute("FromID", fromID.ToString());
        item.SetAttribute("ToID", toID.ToString());
        item.SetAttribute("Name", name);
        item.SetAttribute("Content", content);
        item.SetAttribute("ActionID", actionID.ToString());
        item.SetAttribute("GiftID", giftID.ToString());
        item.SetAttribute("SendTime", sendTime);
        xml.DocumentElement.AppendChild(item);
        xml.Save(path);

        // Reloads the list from disk before changing it, so this method works on what is saved,
        // not on what ChatMessageInfos held before.
        ReadChatMessage();
        MessageInfo info;
        if (!ChatMessageInfos.TryGetValue(other, out info))
        {
            info = new MessageInfo();
            info.ChatPlayerID = other;
            info.Notice = true;
            ChatMessageInfos.Add(other, info);
        }
        info.Name = name;
        info.HeadID = headID;
        info.Content = content;
        info.Time = sendTime;
        info.Type = type;
        // Only received messages raise the unread count. Sending a message does not reset it;
        // SetMessage with op 0 does.
        if (received)
        {
            info.NewNum++;
        }
        SaveChatMessage();
    }

    //op 1 删除会话，op 0 标记已读
    public void SetMessage(int chatPlayerID, int op)
    {
        ReadChatMessage();
        if (op == 1)
        {
            // Deleting a conversation removes its list entry and every history message with that
            // partner, sent or received.
            ChatMessageInfos.Remove(chatPlayerID);
            int me = DataManager.player.GetPlayerID();
            string path = ChatHistoryPath(me);
            XmlDocument xml = LoadXml(path);
            // The matches are collected first and removed afterwards, because removing children
            // while enumerating ChildNodes would upset the enumeration.
            List<XmlElement> removeList = new List<XmlElement>();
            foreach (XmlElement item in xml.DocumentElement.ChildNodes)
            {
                if (Partner(item, me) == chatPlayerID)
                {
                    removeList.Add(item);
                }
            }
            foreach (XmlElement item in removeList)
            {
                xml.DocumentElement.RemoveChild(item);
            }
            xml.Save(path);
        }
        else if (ChatMessageInfos.ContainsKey(chatPlayerID))
        {
            ChatMessageInfos[chatPlayerID].NewNum = 0;
        }
        SaveChatMessage();
    }
    #endregion

    #region 互动动作表
    private static float ReadFloat(XmlElement item, string key)
    {
        string s = item.GetAttribute(key);
        // A missing attribute reads as 0. The invariant culture lets "1.5" parse the same way
        // under any device locale.
        return s == string.Empty ? 0f : float.Parse(s, CultureInfo.InvariantCulture);
    }

    private static Vector3 ReadVector(XmlElement item, string key)
    {
        string s = item.GetAttribute(key);
        if (s == string.Empty)
        {
            return Vector3.zero;
        }
        // Expects "x,y,z": "0,1.2,-3" gives (0, 1.2, -3). Fewer than three parts throw
        // IndexOutOfRangeException.
        string[] v = s.Split(',');
        return new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
    }

    private void LoadBehavior()
    {
        BehaviorDictionary.Clear();
        TextAsset asset = Resources.Load("PVPBehavior") as TextAsset;
        XmlDocument xml = new XmlDocument();
        // asset.text is read without a null check, so Resources/PVPBehavior has to be present.
        xml.LoadXml(asset.text);
        foreach (XmlElement item in xml.SelectSingleNode("Root").ChildNodes)
        {
            BehaviorInfo info = new BehaviorInfo();
            info.ID = int.Parse(item.GetAttribute("ID"));
            info.AnimationID = item.GetAttribute("AnimationID");
            info.Name = item.GetAttribute("Name");

            ActionEffectInfo act = new ActionEffectInfo();
            act.ID = info.ID;
            act.Time = ReadFloat(item, "Time");
            act.MoveTime = ReadFloat(item, "MoveTime");
            act.BackTime = ReadFloat(item, "BackTime");
            act.MyPos = ReadVector(item, "MyPos");
            act.EnePos = ReadVector(item, "EnePos");
            act.MyEffectName = item.GetAttribute("MyEffectName");
            act.MyEffectParent = item.GetAttribute("MyEffectParent");
            act.MyEffectPos = ReadVector(item, "MyEffectPos");
            act.EneEffectName = item.GetAttribute("EneEffectName");
            act.EneEffectParent = item.GetAttribute("EneEffectParent");
            act.EneEffectPos = ReadVector(item, "EneEffectPos");
            act.MyItemName = item.GetAttribute("MyItemName");
            act.MyItemParentMan = item.GetAttribute("MyItemParentMan");
            act.MyItemParentWoman = item.GetAttribute("MyItemParentWoman");
            act.EneItemName = item.GetAttribute("EneItemName");
            act.EneItemParentMan = item.GetAttribute("EneItemParentMan");
            act.EneItemParentWoman = item.GetAttribute("EneItemParentWoman");
            // Face ids go through ReadFloat and are truncated, so a missing id becomes 0, which
            // SetFace treats as no face change.
            act.MyFaceID = (int)ReadFloat(item, "MyFaceID");
            act.MyFaceStartTime = ReadFloat(item, "MyFaceStartTime");
            act.MyFaceLastTime = ReadFloat(item, "MyFaceLastTime");
            act.EneFaceID = (int)ReadFloat(item, "EneFaceID");
            act.EneFaceStartTime = ReadFloat(item, "EneFaceStartTime");
            act.EneFaceLastTime = ReadFloat(item, "EneFaceLastTime");
            info.ActionInfo = act;

            // Dictionary.Add throws if the table holds the same ID twice.
            BehaviorDictionary.Add(info.ID, info);
        }
    }
    #endregion
}
