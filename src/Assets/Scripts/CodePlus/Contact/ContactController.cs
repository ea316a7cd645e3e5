/*
 * Runs the contacts scene, which has a message list and a contacts side with friends, followed
 * stages and blacklist counts. Start wires the button handlers, asks the server for follow and
 * stage data, and builds the message rows one at a time in a coroutine. The static MessageList is
 * a queue of incoming messages, and FixedUpdate drains it one entry at a time. The isIniting flag
 * keeps that draining from overlapping with the initial build, a delete or a clear, while the
 * LittleLoadController spinner shows during each of these.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class ContactController : MonoBehaviour 
{
	public UILabel NickNameLabel;
	public UITexture HeadTexture;
	
	public CommunicationBtn MessageBtn;
	/// <summary>
	/// Static copy of MessagePanel, assigned in Start so other code can reach the panel without a
	/// reference to this component.
	/// </summary>
	public static GameObject _MessagePanel;
	public GameObject MessageParent;
	public GameObject MessagePrefab;
	public GameObject SystemMessagePrefab;
	/// <summary>
	/// Maps each ChatPlayerID to its row, so an incoming message for a known player updates the
	/// existing row instead of adding a second one.
	/// </summary>
	private Dictionary<int,MessageView> ViewDic=new Dictionary<int, MessageView>();
	/// <summary>
	/// While true, FixedUpdate does not start LoadNewMsg, so queued messages wait until the current
	/// build, delete or clear finishes.
	/// </summary>
	private bool isIniting;

	public CommunicationBtn ContactBtn;
	public GameObject ContactParent;
	public GameObject MyFriendsBtn;
	public GameObject MyStagesBtn;
	public GameObject MyBlackBtn;
	
	public UILabel MyFriendsNum;
	public UILabel MyStagesNum;
	public UILabel MyBlackNum;
	
	public GameObject MessagePanel;
	public GameObject MyFriendsPanel;
	public GameObject MyStagesPanel;
	public GameObject MyBlackListPanel;
	
	public GameObject BackBtn;
	public UIScrollBar ScrollBar;

	public LittleLoadController LittleLoadCtrl;
	
	/// <summary>
	/// Queue of messages waiting to be shown. Init clears it, LoadNewMsg consumes index 0, and
	/// nothing here adds to it.
	/// </summary>
	public static List<MessageInfo> MessageList=new List<MessageInfo>();
	public static List<int> PlayerIDs=new List<int>();
	/// <summary>
	/// Player data keyed by ID, read for head textures and sex icons. LoadHeadSex rechecks it after
	/// a member request completes.
	/// </summary>
	public static Dictionary<int,Player> HeadSexDic=new Dictionary<int, Player>();

	/// <summary>
	/// True while the message side is shown, false while the contacts side is shown.
	/// </summary>
	private bool bMessage = true;
	
	// Use this for initialization
	void Start ()
	{
		_MessagePanel = MessagePanel;
		AddEvent();
		Init();
		// Invoke runs ClosePanel on a later frame rather than inside Start.
		Invoke("ClosePanel",0.001f);
	}

	private void ClosePanel()
	{
		MyFriendsPanel.SetActive(false);
		MyStagesPanel.SetActive(false);
		MyBlackListPanel.SetActive(false);
		MessagePanel.GetComponent<UIPanel>().depth = 1;
	}
	
	#region 事件
	private void AddEvent()
	{
		UIEventListener.Get(MessageBtn.gameObject).onClick = ChangePanel;
		UIEventListener.Get(ContactBtn.gameObject).onClick = ChangePanel;		
		UIEventListener.Get(BackBtn).onClick = (go) => { AppController.LoadLevel("MainScene" , false , false); };
		UIEventListener.Get(MyFriendsBtn).onClick = ClickContactsBtn;
		UIEventListener.Get(MyStagesBtn).onClick = ClickContactsBtn;
		UIEventListener.Get(MyBlackBtn).onClick = ClickContactsBtn;
	}
	#endregion

	#region 初始化
	private void Init()
	{
		NetworkManager.Instance.SendFans(FocusCallBack, ErrorCallBack);
		NetworkManager.Instance.GetFollowStageList(GetStageCallBack, ErrorCallBack);
		NickNameLabel.text = DataManager.player.GetNickname();
		AppController.Instance.LoadTexture(HeadTexture, DataManager.player.GetHeadID(), 0 , DataManager.player.GetGender());
		ScrollBar.value = 0f;
		
		// MessageList is static and may still hold entries from an earlier visit, so it is emptied
		// before the rows are rebuilt.
		MessageList.Clear();
		LittleLoadCtrl.Go();
		StartCoroutine("LoadMessages");
	
	}
	
	private void ChangePanel (GameObject go)
	{
		// Clicking the button of the side already shown does nothing. For example, with bMessage
		// true, clicking MessageBtn gives true == true and returns.
		if((go == MessageBtn.gameObject) == bMessage)
		{
			return;
		}
		ContactParent.SetActive(bMessage);
		MessageParent.SetActive(!bMessage);
		ContactBtn.SetSelect(bMessage);
		MessageBtn.SetSelect(!bMessage);
		
		bMessage = !bMessage;
	}

	private void ClickContactsBtn(GameObject go)
	{
		// Picks the panel by the clicked object's name, so the button objects must be named
		// MyFriends, MyStages or MyBlacks.
		switch (go.name)
		{
		case "MyFriends":
			AppController.Instance.WaitMoveInPanel(MyFriendsPanel,new Vector3(650f,0f,0f),Vector3.zero,0.2f);
			break;
		case "MyStages":
			AppController.Instance.WaitMoveInPanel(MyStagesPanel,new Vector3(650f,0f,0f),Vector3.zero,0.2f);
			break;
		case "MyBlacks":
			AppController.Instance.WaitMoveInPanel(MyBlackListPanel,new Vector3(650f,0f,0f),Vector3.zero,0.2f);
			break;
		default:
			Debug.LogError("未知按钮.");
			break;
		}
		
		// The message panel always slides out to the left, by 650 scaled by the root's y scale,
		// even when the name matched no case.
		AppController.Instance.WaitMoveOutPanel(MessagePanel,Vector3.zero,new Vector3(-650 * transform.root.localScale.y,0f),0.2f);
	}
	
	IEnumerator LoadMessages()
	{
		isIniting = true;
		
		ViewDic.Clear();
		
		float start_y = 350f;

		AppController.Instance.ReadChatMessage();
		List<MessageInfo> LatestMessageList = AppController.Instance.ChatMessageInfos.Values.ToList();
		// Moves each message ahead of any older one, giving newest-first order. When item i is
		// newer than item i-1, it is inserted at i-1, its old copy (now at i+1) is removed, and i
		// drops by 2, so the next pass compares from i-1. From i=1 that gives -1, then 0, which
		// the i==0 check skips.
		for(int i=1;i<LatestMessageList.Count;i++)
		{
			if(i==0)
			{
				continue;
			}
			MessageInfo info = LatestMessageList[i];
			MessageInfo lastinfo = LatestMessageList[i - 1];
			string sendtime = info.Time;
			string lasttime = lastinfo.Time;
			System.DateTime date = System.DateTime.Parse (sendtime);
			System.DateTime lastDate = System.DateTime.Parse (lasttime);
			if(date > lastDate)
			{
				LatestMessageList.Insert(i - 1,info);
				LatestMessageList.RemoveAt(i + 1);
				i -= 2;
			}
		}
		foreach(MessageInfo info in LatestMessageList)
		{
			GameObject go;
			// ChatPlayerID 0 marks a system message and uses the system prefab.
			if(info.ChatPlayerID==0)
			{
				go = NGUITools.AddChild(MessageParent,SystemMessagePrefab);
			}
			else
			{
				go = NGUITools.AddChild(MessageParent,MessagePrefab);
			}
			// Rows start at y=350 and each one is placed 140 lower, so the third row sits at y=70.
			go.transform.localPosition = new Vector3(0f,start_y);
			MessageView view = go.GetComponent<MessageView>();
			view.info=info;
			view.ChatPlayerID=info.ChatPlayerID;
			// If the player's data is cached, the head and sex icon are set now. Otherwise a
			// member request is sent, and LoadHeadSex fills in every row whose head is still unset
			// once the request completes.
			if(HeadSexDic.ContainsKey(info.ChatPlayerID))
			{
				if(view.HeadTexture != null)
				{
					AppController.Instance.LoadTexture(view.HeadTexture, info.HeadID.ToString(),0,HeadSexDic[info.ChatPlayerID].GetGender());
				}
				view.SexSprite.spriteName = (HeadSexDic[info.ChatPlayerID].GetGender() == 1 ? "UIPublic_Icon_Male" : "UIPublic_Icon_Female");
				view.SetHead = true;
			}
			else if(view.ChatPlayerID != 0)
			{
				NetworkManager.Instance.StageMemberType = 4;
				NetworkManager.Instance.SendStageMember(info.ChatPlayerID.ToString(),()=>LoadHeadSex(),null);
			}
			view.ContentLabel.text=info.Content;
			view.NameLabel.text=info.Name;
			view.TimeLabel.text=info.Time;
			view.Type=info.Type;
			if(view.ChatPlayerID > 0)
			{
				// IDs 1 to 5 show the service badge. ID 0 is left untouched.
				view.isService.SetActive(view.ChatPlayerID < 6);
			}
			view.ShowNewNum();
			iTween.ScaleFrom(go,new Vector3(1.1f,1.1f),0.2f);
			start_y-=140f;
			UIEventListener.Get(go).onClick=GoChat;
			UIEventListener.Get(view.DeleteBtn).onClick=DeleteMessage;
			ViewDic.Add(view.ChatPlayerID,view);
			yield return new WaitForSeconds(0.05f);
		}
		LittleLoadCtrl.Stop();
		
		// The empty-list placeholder is added only when no rows were created.
		if(MessageParent.transform.childCount == 0)
		{
			GameObject gtem = NGUITools.AddChild(MessageParent,DataManager.Instance.NoPersonPre);
			gtem.transform.localPosition = new Vector3(0f,-150f,0f);
		}
		
		isIniting = false;
	}
	private void LoadHeadSex()
	{
		foreach(Transform child in MessageParent.transform)
		{
			MessageView view = child.GetComponent<MessageView>();
			if(view != null && !view.SetHead && HeadSexDic.ContainsKey(view.ChatPlayerID))
			{
				Player tplayer = HeadSexDic[view.ChatPlayerID];
				AppController.Instance.LoadTexture(view.HeadTexture, tplayer.GetHeadID(),0,tplayer.GetGender());
				view.SexSprite.spriteName = (HeadSexDic[view.ChatPlayerID].GetGender() == 1 ? "UIPublic_Icon_Male" : "UIPublic_Icon_Female");
				view.SetHead = true;
			}
		}
	}
	private void ClearMessage(GameObject go)
	{
		isIniting = true;
		LittleLoadCtrl.Go();
		StartCoroutine(SetClear());
	}
	
	IEnumerator SetClear()
	{
		foreach(KeyValuePair<int,MessageView> pair in ViewDic)
		{
			MessageView view = pair.Value;
			// Calls SetMessage with the row's player ID and 1, the same call DeleteMessage makes
			// when it removes a row.
			AppController.Instance.SetMessage(view.ChatPlayerID , 1);
			// Each row slides right by 800 scaled by the root's x scale and is destroyed after the
			// 0.5 s slide. Rows are handled 0.05 s apart.
			iTween.MoveAdd(view.gameObject,new Vector3(800f * transform.root.localScale.x,0f),0.5f);
			Destroy(view.gameObject,0.5f);
			yield return new WaitForSeconds(0.05f);
		}
		ViewDic.Clear();
		LittleLoadCtrl.Stop();
		
		isIniting = false;
	}
	#endregion
	
	void FixedUpdate()
	{
		if(isIniting)
		{
			return;
		}
		CheckLoad();
	}
	
	private void CheckLoad()
	{
		// Nothing to do while the queue is empty. Otherwise each call starts LoadNewMsg for the
		// front entry only.
		if(MessageList.Count<=0)
		{
			return;
		}
		StartCoroutine(LoadNewMsg());
	}
	
	IEnumerator LoadNewMsg()
	{
		isIniting = true;
		LittleLoadCtrl.Go();
		MessageView view=null;
		int PlayerID=MessageList[0].ChatPlayerID;
		int newnum=0;
		bool have=false;
		// Removes the placeholder left by an empty list before a real row is added.
		if(MessageParent.transform.childCount == 1 && MessageParent.transform.GetChild(0).name.Contains("NoPerson"))
		{
			Destroy(MessageParent.transform.GetChild(0).gameObject);
		}
		// For a known player, rows above its row move down 140 and its row moves to the top at
		// y=350. The unread count it already had is carried into the new info.
		if(ViewDic.ContainsKey(PlayerID))
		{
			have=true;
			newnum=ViewDic[PlayerID].info.NewNum;
			view=ViewDic[PlayerID];
			float y = view.transform.localPosition.y;
			foreach(Transform child in MessageParent.transform)
			{
				if(child.transform.localPosition.y > y)
				{
					child.transform.localPosition = child.transform.localPosition + new Vector3(0f,-140f);
				}
			}
			view.transform.localPosition = new Vector3(0f,350f);
		}
		else
		{
			// For a new player, every row shifts down 140 to free the top slot.
			foreach(Transform child in MessageParent.transform)
			{
				child.transform.localPosition = child.transform.localPosition+new Vector3(0f,-140f);
			}
			GameObject go;
			if(PlayerID>0)
			{
				go = NGUITools.AddChild(MessageParent,MessagePrefab);
			}
			else
			{
				go = NGUITools.AddChild(MessageParent,SystemMessagePrefab);
			}
			go.transform.localPosition = new Vector3(0f,350f);
			view = go.GetComponent<MessageView>();
			iTween.ScaleFrom(go,new Vector3(1.1f,1.1f),0.2f);
			UIEventListener.Get(go).onClick=GoChat;
			UIEventListener.Get(view.DeleteBtn).onClick=DeleteMessage;
		}
		view.info=MessageList[0];
		// Adds the previous row's unread count, so 2 unread plus a new message carrying 1 shows 3.
		view.info.NewNum+=newnum;
		view.ContentLabel.text=MessageList[0].Content;
		if(view.HeadTexture != null)
		{
			AppController.Instance.LoadTexture(view.HeadTexture,MessageList[0].HeadID,0,1);		
		}
		view.NameLabel.text=MessageList[0].Name;
		view.TimeLabel.text=MessageList[0].Time;
		view.Type=MessageList[0].Type;
		view.ChatPlayerID=MessageList[0].ChatPlayerID;
		if(view.ChatPlayerID > 0)
		{
			view.isService.SetActive(view.ChatPlayerID < 6);
		}
		view.ShowNewNum();
		MessageList.RemoveAt(0);
		
		if(!have)
		{
			ViewDic.Add(PlayerID,view);
		}
		// The 0.5 s wait spaces out queued messages, because isIniting blocks the next LoadNewMsg
		// until it clears.
		yield return new WaitForSeconds(0.5f);
		isIniting = false;
		LittleLoadCtrl.Stop();
		ScrollBar.value = 0f;
	}
	
	private void DeleteMessage(GameObject go)
	{
		isIniting = true;
		LittleLoadCtrl.Go();
		MessageView view = go.GetComponentInParent<MessageView>();
		
        AppController.Instance.SetMessage(view.ChatPlayerID , 1);
		// The deleted row's y is kept so DoDelete can move up only the rows below it.
		float top=view.transform.localPosition.y;
		iTween.ScaleTo(view.gameObject,Vector3.zero,0.2f);
		Destroy(view.gameObject,0.2f);
		ViewDic.Remove(view.ChatPlayerID);
		StartCoroutine(DoDelete(top));
	}
	IEnumerator DoDelete(float y)
	{
		// Waits until the 0.2 s Destroy has run, so the childCount check below no longer counts
		// the deleted row.
		yield return new WaitForSeconds(0.2f);
		foreach(Transform child in MessageParent.transform)
		{
			if(child.localPosition.y < y)
			{
				// Rows below move up by 156 scaled by the root's x scale, while rows are spaced
				// 140 apart.
				iTween.MoveAdd(child.gameObject,new Vector3(0,156f * transform.root.localScale.x),0.2f);
			}
		}
		if(MessageParent.transform.childCount == 0)
		{
			GameObject gtem = NGUITools.AddChild(MessageParent,DataManager.Instance.NoPersonPre);
			gtem.transform.localPosition = new Vector3(0f,-150f,0f);
		}
		yield return new WaitForSeconds(0.2f);
		isIniting=false;
		LittleLoadCtrl.Stop();
	}
	
	private void GoChat(GameObject go)
	{
		MessageView view = go.GetComponent<MessageView>();
		// Type 0 fetches the player's card, and GoChatCallBack then opens the chat. Type 2 opens
		// the wall scene. Any other type opens a system-message chat.
		if(view.info.Type==0 )
		{
			NetworkManager.Instance.ListType=3;
			NetworkManager.Instance.SendSetPlayerCardRequest(()=>GoChatCallBack(),errorCode=>ErrorCallBack(errorCode),view.ChatPlayerID.ToString(),0);
		}
		else if (view.info.Type == 2)
		{
			AppController.Instance.SetMessage(0, 0);
			AppController.LoadLevel("WallScene", false, false);
		}
		else
		{
			GoChatStraight();
		}
	}
	
	private void GoChatStraight()
	{
		// Builds a placeholder card whose player carries only a nickname, because no card request
		// is made for these messages.
		ChatController.ChatInfo=new UserCardData{ player=new Player() };
		ChatController.ChatInfo.player.SetNickname("系统消息");
		AppController.Instance.SetMessage(0, 0);
		AppController.Instance.ChatFromTalvoTo = 2;
		AppController.LoadLevel("ChatScene", false, false);
	}
	
	private void GoChatCallBack()
	{
		ChatController.ChatInfo=AppController.Instance.ChatPlayer;
		AppController.Instance.SetMessage(ChatController.ChatInfo.player.GetPlayerID(), 0);
		AppController.Instance.ChatFromTalvoTo = 2;
		AppController.LoadLevel("ChatScene", false, false);
	}
	
	private void ErrorCallBack(short errorcode)
	{
		AppController.Instance.ShowTips(errorcode.ToString());
	}
	
	private void FocusCallBack()
	{
		// Joins followed and blacklisted IDs with commas. Follows 7 and 9 plus blacklisted 12 give
		// "7,9,12" after the trailing comma is trimmed.
		string IDList = string.Empty;
		foreach(FollowInfo info in AppController.Instance.FollowList)
		{
			IDList += info.PlayerID + ",";
		}
		foreach(FollowInfo info in AppController.Instance.BlackList)
		{
			IDList += info.PlayerID + ",";
		}
		IDList = IDList.TrimEnd(',');
		NetworkManager.Instance.ListType=2;
		NetworkManager.Instance.SendSetPlayerCardRequest(()=>{ GetInfoCallBack(); } , (errorCode) => ErrorCallBack(errorCode) , IDList, 0);
	}
	
	private void GetInfoCallBack()
	{
		MyFriendsPanel.GetComponent<MyFriendController>().AddPlayer(AppController.Instance._FollowList.Count);
		MyBlackListPanel.GetComponent<MyFriendController>().AddPlayer(AppController.Instance._BlackList.Count);

		MyFriendsNum.text = AppController.Instance._FollowList.Count.ToString();
		MyBlackNum.text = AppController.Instance._BlackList.Count.ToString();
	}
	private void GetStageCallBack()
	{
		MyStagesPanel.GetComponent<MyFriendController>().AddPlayer(AppController.Instance.MyStages.Count);
		MyStagesNum.text = AppController.Instance.MyStages.Count.ToString();
	}
}
