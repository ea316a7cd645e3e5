/*
 * Runs a one-to-one chat screen: Init picks the partner from the AppController list selected by
 * ChatFromTalvoTo, builds both avatars and lays out the last 50 stored messages as right-side
 * (own) or left-side (partner) bubbles. The shared field y is the vertical cursor for the next
 * bubble, lowered by each bubble's background height plus 30 once layout has settled, which is why
 * heights are read only after a yield. Outgoing text passes through SendMessage, which renders it,
 * stores it via AppController.AddChat and sends it with NetworkManager. Incoming messages arrive
 * through the static GotNewChat/NewChat pair, which FixedUpdate polls. OptionController reads the
 * static ChatInfo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System;
using Random = UnityEngine.Random;

public class ChatController : MonoBehaviour
{
	/// <summary>
	/// Static so OptionController can read the current partner; Init assigns it from the list
	/// chosen by ChatFromTalvoTo.
	/// </summary>
	public static UserCardData ChatInfo;
	public GameObject ExpressionButton;
	public BehaviorView ExpressionPanel;
	public GameObject SendButton;
	public GameObject ChatPanel;
	public UIInput MessageLabel;
	public GameObject RightChatPre;
	public GameObject LeftChatPre;
	public GameObject BackButton;
	public UILabel NameLabel;
	public GameObject InPut;
	/// <summary>
	/// Polled in FixedUpdate: when true, NewChat is drawn as a left bubble, then the flag is
	/// cleared and NewChat is replaced with an empty message.
	/// </summary>
	public static bool GotNewChat;
	public static ChatMessagePVP NewChat = new ChatMessagePVP();
	public List<GameObject> ChatObjects = new List<GameObject>();
	public List<ChatMessagePVP> ChatList = new List<ChatMessagePVP>();
	/// <summary>
	/// Once ChatObjects holds more bubbles than this, WaitForBar sets the scroll bar to 1 instead
	/// of 0.
	/// </summary>
	public int MoveLimit = 4;
	/// <summary>
	/// X offsets for partner (lx) and own (rx) bubbles; y starts at 226 and only decreases as
	/// bubbles are stacked.
	/// </summary>
	private float lx = -25f;
	private float rx = 18f;
	private float y = 226f;
	/// <summary>
	/// Starts at the full stored history count, not just the 50 drawn; AddTotalChat raises it and
	/// trims the oldest bubble from 50 on.
	/// </summary>
	private int totalChat;
	public static bool isGM = false;
	public UILabel TipLabel;
	public GameObject JumpParent;
	public GameObject JumpCoin;
	public UIScrollBar bar;
	public GameObject MessageButton;
	public OptionController MessagePanel;
	public GameObject MyModelParent;
	public GameObject PVPModelParent;
	public PlayerAnimCtrl MyModel;
	public PlayerAnimCtrl PVPModel;
	public GameObject ReportPanel;
	public GameObject ReportSucessfulPanel;

	private bool IsExpression;
	/// <summary>
	/// Blocks a second expression toggle while the 0.3 s slide of WaitChangeEx is still running.
	/// </summary>
	private bool CanChange = true;

	private void Start()
	{
		StartCoroutine(Init());
		AddEvent();
		// The report panels are hidden 0.01 s after Start rather than in Start itself.
		Invoke("Close", 0.01f);
	}

	private void Close()
	{
		ReportPanel.SetActive(false);
		ReportSucessfulPanel.SetActive(false);
	}

	public void CoinJump(int coin)
	{
	}

    /// <summary>
    /// Pops the object in from 0.1 scale, waits 0.5 s, floats it up 250 units scaled by the root's
    /// x scale, and fades alpha by 0.025 every 0.05 s; from alpha 1 that is 40 steps, about 2 s,
    /// before the object is destroyed.
    /// </summary>
    private IEnumerator TweenJump(GameObject go)
    {
        iTween.ScaleFrom(go, new Vector3(0.1f,0.1f), 0.3f);
        yield return new WaitForSeconds(0.5f);
        iTween.MoveAdd(go, new Vector3(0f, 250f * this.transform.root.localScale.x), 2f);
        UILabel lab = go.GetComponent<UILabel>();
        while (lab.alpha > 0)
        {
            lab.alpha -= 0.025f;
            yield return new WaitForSeconds(0.05f);
        }
        Destroy(go);
    }


    private IEnumerator Init()
	{
		ExpressionPanel.CloseBG.SetActive(false);
		TipLabel.gameObject.SetActive(false);
		MessagePanel.gameObject.SetActive(false);

		// Source 2 assigns nothing, so ChatInfo keeps whatever value the static already held.
		if (AppController.Instance.ChatFromTalvoTo == 0)
		{
			ChatInfo = AppController.Instance.UserCardDataList[AppController.Instance.TalvoToIndex];
		}
		else if (AppController.Instance.ChatFromTalvoTo == 1)
		{
			ChatInfo = AppController.Instance.SearchResultList[AppController.Instance.SearchIndex];
		}
		else if (AppController.Instance.ChatFromTalvoTo == 2)
		{

		}
		else if (AppController.Instance.ChatFromTalvoTo == 3)
		{
			ChatInfo = AppController.Instance._FollowList[AppController.Instance.FollowIndex];
		}
		else if (AppController.Instance.ChatFromTalvoTo == 4)
		{
			ChatInfo = AppController.Instance.StagePlayerCard[0];
		}
		else if (AppController.Instance.ChatFromTalvoTo == 5)
		{
			ChatInfo = AppController.Instance.StageMembersCard[0];
		}

		AppController.Instance.ChatPlayerID = ChatInfo.player.GetPlayerID();
		NameLabel.text = ChatInfo.player.GetNickname();
		MessagePanel.Init();

		// Partners with player ids 1 to 5 show TipLabel.
		isGM = ChatInfo.player.GetPlayerID() > 0 && ChatInfo.player.GetPlayerID() < 6;
		if (isGM)
		{
			ShowGM();
		}

		// Drops any pending incoming message so one left over from an earlier screen is not drawn
		// in this chat.
		GotNewChat = false;
		NewChat = new ChatMessagePVP();

		// Existing models are destroyed before new ones are built, so repeated Init calls do not
		// stack avatars.
		if (MyModel != null)
		{
			Destroy(MyModel.gameObject);
			MyModel = null;
		}
		if (PVPModel != null)
		{
			Destroy(PVPModel.gameObject);
			PVPModel = null;
		}
		foreach (Transform child in ChatPanel.transform)
		{
			Destroy(child.gameObject);
		}
		ChatObjects.Clear();
		// Own avatar uses the local player's gender and base prefabs; the partner below uses the
		// PVP prefabs plus the partner's avatar dictionary.
		MyModel = NGUITools.AddChild(MyModelParent, DataManager.player.IsMale() ? DataManager.Instance.MaleBase : DataManager.Instance.FemaleBase).GetComponent<PlayerAnimCtrl>();
		DataManager.Instance.LoadAvatar(MyModel.gameObject);
        
		PVPModel = NGUITools.AddChild(PVPModelParent, ChatInfo.player.IsMale() ? DataManager.Instance.PVPMale : DataManager.Instance.PVPFemale).GetComponent<PlayerAnimCtrl>();
		DataManager.Instance.LoadAvatar(PVPModel.gameObject, ChatInfo.player.GetAvatarDic()); //load PVP
        
		ChatList.Clear();
        ChatList = AppController.Instance.CheckChatList(DataManager.player.GetPlayerID(), ChatInfo.player.GetPlayerID()); //获得聊天记录
		// CheckChatList can return null; an empty list keeps later Add and Count calls working.
		if (ChatList == null)
		{
			ChatList = new List<ChatMessagePVP>();
		}
		else
		{
			// Only the newest 50 are drawn: with 120 stored messages, start is 70.
			int start = ChatList.Count > 50 ? ChatList.Count - 50 : 0;

			for (int i = start; i < ChatList.Count; i++)
			{
				ChatMessagePVP msg = ChatList[i];

				GameObject prefab = null;
				ChatItemView item = null;
				if (msg.FromID == DataManager.player.GetPlayerID())
				{
					prefab = NGUITools.AddChild(ChatPanel, RightChatPre);
					prefab.transform.localPosition = new Vector3(rx, y);
					item = prefab.GetComponent<ChatItemView>();
				}
				else
				{
					prefab = NGUITools.AddChild(ChatPanel, LeftChatPre);
					prefab.transform.localPosition = new Vector3(lx, y); 
                    item = prefab.GetComponent<ChatItemView>();
					item.bLeft = true;
				}
				prefab.name = msg.ActionID.ToString();
				UIEventListener.Get(prefab).onClick = RedoAction;

				// Messages of 11 characters or fewer get a width of 26 per character, after one
				// fixed update; "hello" gets 130.
				if (msg.Content.Length <= 11)
				{
					yield return new WaitForFixedUpdate();
					item.ContentLabel.width = msg.Content.Length * 26;
				}
				item.ContentLabel.text = msg.Content;
				// Waits until the end of the frame so ChatContentBG.height reflects the new text
				// before y is lowered.
				yield return new WaitForEndOfFrame();
				y = y - item.ChatContentBG.height - 30;

				// Takes hours and minutes from the second space-separated part of SendTime:
				// "14:05:33" becomes "14:05".
				string[] ss = msg.SendTime.Split(' ');
				string time = ss[1].Split(':')[0] + ":" + ss[1].Split(':')[1];
				item.TimeLabel.text = time;

				ChatObjects.Add(prefab);
			}
		}
		totalChat = ChatList.Count;

		StartCoroutine(WaitForBar());
	}

	/// <summary>
	/// After one fixed update, sets the bar to 1 when bubbles exceed MoveLimit; otherwise it waits
	/// another 0.1 s and sets it to 0.
	/// </summary>
	private IEnumerator WaitForBar()
	{
		yield return new WaitForFixedUpdate();
		if (ChatObjects.Count > MoveLimit)
		{
			Debug.Log("这里上面");
			bar.value = 1;
		}
		else
		{
			Debug.Log("这里这里");
			yield return new WaitForSeconds(0.1f);
			bar.value = 0;
		}
	}

	
	public void ShowGM()
	{
		TipLabel.gameObject.SetActive(true);
	}

	public void SPJump(int sp)
    {
        
	}

	/// <summary>
	/// The send button goes through SendMessage(GameObject), which calls SendMessage with defaults,
	/// so the typed text is the one sent.
	/// </summary>
	private void AddEvent()
	{
		UIEventListener.Get(ExpressionButton).onClick = OnClickExpression;
		UIEventListener.Get(ExpressionPanel.CloseBG).onClick = OnClickExpression;
		UIEventListener.Get(BackButton).onClick = OnClickBackButton;
		UIEventListener.Get(SendButton).onClick = SendMessage;
		UIEventListener.Get(MessageButton).onClick = OnClickMessageButton;
	}

	public void OnClickExpression(GameObject go)
	{
		StartCoroutine(WaitChangeEx());
	}

	/// <summary>
	/// Toggles the expression panel: opening shows CloseBG, moves the panel to y 0 and the input up
	/// by 500 times the root scale; closing reverses both. IsExpression flips only after the 0.3 s
	/// wait.
	/// </summary>
	private IEnumerator WaitChangeEx()
	{
		if (CanChange)
		{
			CanChange = false;
			if (IsExpression)
			{
				iTween.MoveTo(ExpressionPanel.gameObject, new Vector3(0f, -500f * this.transform.root.localScale.y, -800 * this.transform.root.localScale.z), 0.2f);
				iTween.MoveTo(InPut, Vector3.zero, 0.2f);
				yield return new WaitForSeconds(0.3f);
				IsExpression = false;
				ExpressionPanel.CloseBG.SetActive(false);
			}
			else
			{
				ExpressionPanel.CloseBG.SetActive(true);
				iTween.MoveTo(ExpressionPanel.gameObject, new Vector3(0f, 0f, -800 * this.transform.root.localScale.z), 0.2f);
				iTween.MoveTo(InPut, new Vector3(0f, 500f * this.transform.root.localScale.y, -800 * this.transform.root.localScale.z), 0.2f);
				yield return new WaitForSeconds(0.3f);
				IsExpression = true;
			}
			CanChange = true;
		}
	}

	public void SendMessage(GameObject go)
	{
		SendMessage();
	}

	/// <summary>
	/// Sources 0, 1, 4 and 5 return to UserListScene; 2 and 3 clear ContactController.HeadSexDic
	/// and return to MessageScene.
	/// </summary>
	private void OnClickBackButton(GameObject go)
	{
		if (AppController.Instance.ChatFromTalvoTo == 0)
		{
			AppController.LoadLevel("UserListScene");
		}
		else if (AppController.Instance.ChatFromTalvoTo == 1)
		{
			AppController.LoadLevel("UserListScene");
		}
		else if (AppController.Instance.ChatFromTalvoTo == 2)
		{
			ContactController.HeadSexDic.Clear();
			AppController.LoadLevel("MessageScene");
		}
		else if (AppController.Instance.ChatFromTalvoTo == 3)
		{
			ContactController.HeadSexDic.Clear();
			AppController.LoadLevel("MessageScene");
		}
		else if (AppController.Instance.ChatFromTalvoTo == 4)
		{
			AppController.LoadLevel("UserListScene");
		}
		else if (AppController.Instance.ChatFromTalvoTo == 5)
		{
			AppController.LoadLevel("UserListScene");
		}
		else
		{
			Debug.Log("不知道你从哪里来~~~");
		}
	}

	public void RedoAction(GameObject go)
	{
	}

	/// <summary>
	/// Slides MessagePanel in from x 650 and hides both avatars; OptionController.open records
	/// whether TipLabel was showing, so its Back button can restore it.
	/// </summary>
	private void OnClickMessageButton(GameObject go)
	{
		AppController.Instance.WaitMoveInPanel(MessagePanel.gameObject,
			new Vector3(650f, 0f, -800f), 
			new Vector3(0f, 0f, -800f * transform.root.localScale.z), 0.2f);

		MyModelParent.SetActive(false);
		PVPModelParent.SetActive(false);
        
		OptionController.open = TipLabel.gameObject.activeSelf;

		TipLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns when the input box is empty, even if content is passed. A non-empty content argument
	/// is drawn and stored locally but not sent over the network and not counted by AddTotalChat;
	/// with no argument, the typed text is sent.
	/// </summary>
	public void SendMessage(string content = "", int ActionID = 0, int GiftID = 0)
	{
		if (MessageLabel.value == string.Empty)
		{
			return;
		}
     
		bool bSendMessage = true;
		GameObject Chatitem = NGUITools.AddChild(ChatPanel, RightChatPre);
		ChatItemView item = Chatitem.GetComponent<ChatItemView>();
		Chatitem.transform.localPosition = new Vector3(rx, y);
		Chatitem.name = ActionID.ToString();
		UIEventListener.Get(Chatitem).onClick = RedoAction;
         
		// WaitChangeY lowers y after a fixed update, once the new bubble has its height.
		StartCoroutine(WaitChangeY(item.ChatContentBG));
		if (content == string.Empty)
		{
			content = MessageLabel.value;
		}
		else
		{
			bSendMessage = false;
		}
		item.ContentLabel.text = content;
		
		// The invariant culture formats the time as HH:mm:ss after a space, so ss[1] holds the
		// time and the label gets e.g. "09:41".
		string[] ss = System.DateTime.Now.ToString(CultureInfo.InvariantCulture).Split(' ');
		string time = ss[1].Split(':')[0] + ":" + ss[1].Split(':')[1];
		item.TimeLabel.text = time;
		StartCoroutine("WaitForBar");
		if (content.Length <= 11)
		{
			item.ContentLabel.width = content.Length * 26;
		}
		ChatObjects.Add(Chatitem);
		// The message is stored locally before the network send, so it stays in history even if
		// SendChat reports an error.
		AppController.Instance.AddChat(DataManager.player.GetPlayerID(), ChatInfo.player.GetPlayerID(), ChatInfo.player.GetNickname(), content, ChatInfo.player.GetHeadID(), ActionID, GiftID, false, 0, string.Empty);
		MessageLabel.value = string.Empty;
		if (!bSendMessage)
		{
			return;
		}

		NetworkManager.Instance.SendChat(SendMessageCalleBack, ErrorCallBack, ChatInfo.player.GetPlayerID(), content, ActionID, GiftID);

		AddTotalChat();
	}

	private IEnumerator WaitChangeY(UISprite BG)
	{
		yield return new WaitForFixedUpdate();
		y = y - BG.height - 30;
	}

	private void SendMessageCalleBack()
	{
		StartCoroutine(WaitForBar());
	}

	/// <summary>
	/// Same y step as WaitChangeY for incoming bubbles; it also resnaps the scroll bar once the
	/// bubble count is over MoveLimit.
	/// </summary>
	private IEnumerator WaitOne(ChatItemView item)
	{
		yield return new WaitForFixedUpdate();
		y = y - 30 - item.ChatContentBG.height;
		if (ChatObjects.Count > MoveLimit)
			StartCoroutine(WaitForBar());
	}

	private void ErrorCallBack(short errorcode)
	{
		AppController.Instance.ShowTips(ConfigManager.Instance.ErrorDictionary[errorcode]);
	}

	/// <summary>
	/// Once totalChat reaches 50, each new message destroys the oldest bubble; with 49 in history,
	/// the next message makes 50 and removes ChatObjects[0].
	/// </summary>
	private void AddTotalChat()
	{
		totalChat++;
		if (totalChat >= 50)
		{
			Destroy(ChatObjects[0]);
			ChatObjects.RemoveAt(0);
		}
	}

	private void FixedUpdate()
	{
		if (!GotNewChat)
		{
			return;
		}
		GotNewChat = false;

		GameObject Chatitem = NGUITools.AddChild(ChatPanel, LeftChatPre);
		ChatItemView item = Chatitem.GetComponent<ChatItemView>();

		Chatitem.transform.localPosition = new Vector3(lx, y);
		Chatitem.name = NewChat.ActionID.ToString();
		UIEventListener.Get(Chatitem).onClick = RedoAction;
		item.bLeft = true;

		StartCoroutine(WaitForBar());
		StartCoroutine(WaitOne(item));
		string str = NewChat.Content;
		item.ContentLabel.text = str;
		string[] ss = NewChat.SendTime.Split(' ');
		string time = ss[1].Split(':')[0] + ":" + ss[1].Split(':')[1];
		item.TimeLabel.text = time;

		if (str.Length <= 11)
		{
			item.ContentLabel.width = str.Length * 26;
		}
		// A positive ActionID also plays that action on the expression panel, with a flag saying
		// whether the message was addressed to the local player.
		if (NewChat.ActionID > 0)
		{
			StartCoroutine(ExpressionPanel.PlayActionAnim(NewChat.ActionID, NewChat.ToID == DataManager.player.GetPlayerID()));
		}

		NewChat = new ChatMessagePVP();
		ChatObjects.Add(Chatitem);
        AppController.Instance.SetMessage(ChatInfo.player.GetPlayerID(), 0);
		
		AddTotalChat();
	}
}

/// <summary>
/// Parts of one chat bubble; bLeft marks a partner bubble.
/// </summary>
public class ChatItemView : MonoBehaviour
{
	public bool bLeft;
	public UILabel TimeLabel;
	public UILabel ContentLabel;
	public UISprite ChatContentBG;
}

public class ExperssionElement : MonoBehaviour
{
	
}
