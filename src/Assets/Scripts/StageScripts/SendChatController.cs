/*
 * Shows stage chat as a vertical list of bubbles. Messages from the server push, and copies of the
 * local player's own sends, are queued in newChatList. Update turns at most one queued message
 * into a bubble per frame. In the next frame it measures that bubble to move the next slot down
 * and, once the list reaches the bottom, to scroll the parent. The send-success callback only sets
 * a flag, and Update clears the input field when it sees it. At most 100 bubbles are kept.
 */
using UnityEngine;
using System.Collections.Generic;

public class SendChatController : MonoBehaviour
{
    private bool bChatSuccess=false;
    private bool bGetNewChat=false;
    /// <summary>
    /// Local y of the next bubble; it starts at 240 and falls by each bubble's height plus 50.
    /// </summary>
    private float fPosY;
    private int iMsgNum;
    /// <summary>
    /// Position that GridMove eases ChatParent toward; it rises only after bubbles pass below -280.
    /// </summary>
    private Vector3 ChatParentTargetPos;
	/// <summary>
	/// Set when a bubble has just been created, so its size is read on the following Update rather
	/// than in the same frame.
	/// </summary>
	private bool bMeasurePending=false;
	/// <summary>
	/// Static flag set at the end of Awake.
	/// </summary>
	public static bool bReady = false;
	public UIInput input;
    public GameObject SendButton;
    public GameObject ChatParent;
    public GameObject ChatPrefab;
    private List<ChatMessage> newChatList = new List<ChatMessage>();
    /// <summary>
    /// Keeps one randomly chosen colour per sender id for the life of this component.
    /// </summary>
    private Dictionary<int, Color> ColorDic = new Dictionary<int, Color>();
    private float TweenSpeed = 20;
    private Color Green = new Color(178/255f, 243/255f, 109/255f);
    private Color Blue = new Color(143/255f, 235/255f, 255/255f);
    private Color Yellow = new Color(255/255f, 222/255f, 132/255f);
    private Color Purple = new Color(255/255f, 151/255f, 253/255f);
    private ChatInStage pendingView;
    private List<GameObject> ChatObjList = new List<GameObject>();
 
    // Use this for initialization
    void Awake() 
    {
        Init();
        AddEvent();
		bReady = true;
    }

    private void Init()
    {
        fPosY = 240;
        iMsgNum = 0;
        // Incoming messages arrive through ChatPushCallBack and wait in newChatList.
        ChatRoomManager.Instance.ChatPush(ChatPushCallBack);
    }

    private void ChatPushCallBack(ChatMessage msg)
    {
        newChatList.Add(msg);
        bGetNewChat = true;
    }


    private void AddEvent() 
    {
        UIEventListener.Get(SendButton).onClick = SendChat;
    }

    /// <summary>
    /// Sends the input text and queues a local copy at once, without waiting for the server. Empty
    /// input does nothing. The input is cleared only after CallBack reports success.
    /// </summary>
    private void SendChat(GameObject go) 
    {
        if (input.value != string.Empty)
        {   
          
            ChatRoomManager.Instance.SendChat(new List<int>(), input.value, 0, CallBack);
            bGetNewChat = true;
            ChatMessage msg = new ChatMessage();
            msg.content = input.value;
            msg.Flag = 0;
            msg.FromID = DataManager.player.GetPlayerID();
            msg.Type = 0;
            msg.Name = DataManager.player.GetNickname();
            msg.TimeStamp = ConfigManager.Instance.GetTimeStamp();
            newChatList.Add(msg);            
        }
    }

    /// <summary>
    /// Same as the button handler, but for text supplied by code, such as UpStageController's
    /// announcement. Its success callback still clears the input field.
    /// </summary>
    public void SendChat(string content)
    {
        if (content != string.Empty)
        {   
          
            ChatRoomManager.Instance.SendChat(new List<int>(), content, 0, CallBack);
            bGetNewChat = true;
            ChatMessage msg = new ChatMessage();
            msg.content = content;
            msg.Flag = 0;
            msg.FromID = DataManager.player.GetPlayerID();
            msg.Type = 0;
            msg.Name = DataManager.player.GetNickname();
            msg.TimeStamp = ConfigManager.Instance.GetTimeStamp();
            newChatList.Add(msg);            
        }
    }

    /// <summary>
    /// GridMove runs only when CheckChatList returns true, so the parent does not move in a frame
    /// that measures a new bubble.
    /// </summary>
    void Update()
    {
        if (bChatSuccess)
        {
            ChatCallBack();
        }

        if (bGetNewChat)
        {
            NewChatPush();
        }

		if(!CheckChatList()) return;
		
		GridMove();
    }

    private void GridMove()
    {
        ChatParent.transform.localPosition = Vector3.Lerp(ChatParent.transform.localPosition, ChatParentTargetPos, TweenSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Works in two phases. If a bubble awaits measurement, it adds 50 to the height of MessageBG,
    /// grows the collider by 20 in y, and moves fPosY down by that amount; the target position
    /// scrolls up by the same amount only if fPosY was already at or below -280. It then returns
    /// false. Otherwise it creates one bubble if any are queued. For example, a height of 80 gives
    /// 130, and fPosY goes from 240 to 110.
    /// </summary>
    private bool CheckChatList()
    {
		if(bMeasurePending)
        {
			float dlt = pendingView.MessageBG.localSize.y + 50;
			var collider = pendingView.MessageBG.GetComponent<BoxCollider>();
			collider.size += new Vector3(0, 20);
            if (fPosY <= -280)
            {
                ChatParentTargetPos += new Vector3(0, dlt);   
            }
            fPosY -= dlt;
            pendingView = null;
            bMeasurePending = false;
            return false;
        }

        if (newChatList.Count > 0)
        {
            CreateNewChat();
        }
        return true;
    }

    /// <summary>
    /// Takes the oldest queued message. The head image comes from ChatHeadInfoDic when the sender
    /// is known. Otherwise a member request is sent with StageMemberType 3, and LoadHead fills the
    /// image in later.
    /// </summary>
    private void CreateNewChat()
    {
        ChatMessage data = newChatList[0];
        GameObject obj = NGUITools.AddChild(ChatParent, ChatPrefab);
        ChatInStage view = obj.GetComponent<ChatInStage>();
        view.FromID = data.FromID;
        if (StageSettingCtrl.ChatHeadInfoDic.ContainsKey(view.FromID))
        {
            Player player = StageSettingCtrl.ChatHeadInfoDic[view.FromID];
            AppController.Instance.LoadTexture(view.Head, player.GetHeadID(), 0, player.GetGender());
            view.SetHead = true;
        }
        else
        {    
            NetworkManager.Instance.StageMemberType = 3;
            NetworkManager.Instance.SendStageMember(view.FromID.ToString(), LoadHead, null);
        }
        
        view.Name.text = data.Name;
        view.Time.text = ConfigManager.Instance.TimeStamp2Str(data.TimeStamp);
        view.Message.text = data.content;
        UISprite circle = view.HeadCircle;
        Color col = CheckColor(data.FromID);
        view.MessageBG.color = col;
        circle.color = col;
        obj.transform.localPosition = new Vector3(0, fPosY);
        iMsgNum++;
        bMeasurePending = true;
        pendingView = view;
        newChatList.RemoveAt(0);

        ChatObjList.Add(obj);
        // Past 100 bubbles, the oldest is destroyed, so the list holds the newest 100.
        if (ChatObjList.Count > 100)
        {
            Destroy(ChatObjList[0]);
            ChatObjList.RemoveAt(0);
        }
    }

    /// <summary>
    /// Scans every bubble and fills any head not yet set whose sender is now in ChatHeadInfoDic, so
    /// one response can complete several bubbles.
    /// </summary>
    private void LoadHead()
    {
        foreach (Transform child in ChatParent.transform)
        {
            ChatInStage view = child.GetComponent<ChatInStage>();
            if (view != null && !view.SetHead && StageSettingCtrl.ChatHeadInfoDic.ContainsKey(view.FromID))
            {
                Player player = StageSettingCtrl.ChatHeadInfoDic[view.FromID];
                AppController.Instance.LoadTexture(view.Head, player.GetHeadID(), 0, player.GetGender());
                view.SetHead = true;
            }
        }
    }

    /// <summary>
    /// The first time an id appears, one of the four colours is chosen at random; Range(0,4) yields
    /// 0 to 3, so every case is covered. Later calls return the stored colour.
    /// </summary>
    private Color CheckColor(int id)
    {
        if (!ColorDic.ContainsKey(id))
        {
            Color temp = Color.white;
            switch (Random.Range(0,4))
            {
                case 0:
                    temp = Green;
                    break;
                case 1:
                    temp = Blue;
                    break;
                case 2:
                    temp = Yellow;
                    break;
                case 3:
                    temp = Purple;
                    break;
            }
            ColorDic.Add(id, temp);
        }
        return ColorDic[id];
    }

    private void NewChatPush()
    {
        bGetNewChat = false;
    }

    private void ChatCallBack()
    {
        bChatSuccess = false;
        input.value = string.Empty;
    }

    /// <summary>
    /// Runs when the server accepts a send; the next Update then clears the input.
    /// </summary>
    private void CallBack()
    {
        bChatSuccess = true;
    }
}
