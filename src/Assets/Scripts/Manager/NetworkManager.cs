/*
 * Sends every client request to the game server and turns the replies into shared app state. Each
 * public Send or Get method builds a JSON object whose RequestID names the operation, puts its
 * text into a single WWWForm field called "data", and passes it to Request.SendRequest. Along with
 * it go ServerIP, a private response handler (null for a few requests), the shared ErrorCallBack
 * and the caller's success and error callbacks. The handlers parse the reply, check ErrorCode
 * against Success, and copy the data into AppController.Instance, DataManager, PlayerPrefs or
 * static controller collections before they call the caller's callback. Some handlers are shared:
 * CardInfoCallBack routes by the ListType field, GetStageMembers by StageMemberType, and
 * SigninCallBack ends every login and registration path by filling DataManager and opening the TCP
 * connection. One instance persists across scenes, drives TCPManager in FixedUpdate, and fetches
 * chats again when TCP pushes a message notice.
 */
using UnityEngine;
using System;
using HTTP;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class NetworkManager : MonoBehaviour
{
	#region Key
	/// <summary>
	/// Appended to the mobile number stored in PlayerPrefs, and the result is passed through
	/// AppController.GetMD5 to make the Sign field of the verification-code and registration
	/// requests.
	/// </summary>
	public const string AddKey = "YOUR_SIGN_KEY";
	#endregion

	#region Response
	/// <summary>
	/// RequestSuccess accepts only this ErrorCode. The search, stage-list and chat handlers instead
	/// treat any code not greater than this as success, so 0 or a negative code passes there.
	/// </summary>
	public const short Success = 1;
	#endregion

	#region Request
	/// <summary>
	/// RequestID values. Each send method writes exactly one of them into its JSON, and the
	/// response handler it attaches must match the reply shape of that request.
	/// </summary>
	public const short SigninRequest = 101;
	public const short ChatRoomMessageRequest = 210;
	public const short RegisterRequest = 102;
	public const short VcodeRequest = 103;
	public const short BuyRequest = 105;
	public const short SaveAvatarRequest = 107;
	public const short SearchRequest = 111;
	public const short FansRequest = 112;
	public const short CardRequest = 205;
	public const short FollowRequest = 207;
	public const short SendChatRequest = 208;
	public const short GetChatRequest = 209;
	public const short SendTypeRequest = 212;
	public const short SendNewPlayer = 213;
	public const short SendFeedback = 301;
	public const short GetForgotPwdVcode = 302;
	public const short SubmitSetNewPwd = 303;
	public const short SubmitNewNickName = 304;
	public const short FollowStageRequest = 305;
	public const short FollowStageList = 306;
	public const short StageMemberRequest = 307;
	public const short SaveCartRequest = 401;
	public const short GetMoney = 402;
	public const short ReportRequest = 501;
	public const short UpdatePlayerInfoRequest = 530;
	public const short Check3rdLoginRequest = 600;
	public const short Reg3rdLoginRequest = 601;
	public const short Login3rdLoginRequest = 602;
	public const short BindPhoneVCodeRequest = 603;
	public const short BindPhoneRequest = 604;
	public const short BindThirdPartyAccount = 605;
	#endregion

	#region Variations
	[HideInInspector]
	public int PrevCardCount;
	[HideInInspector]
	public int ListType;
	#endregion
	/// <summary>
	/// Backing field of the singleton, set in Awake or through the Instance setter.
	/// </summary>
	private static NetworkManager _instance;
	/// <summary>
	/// Static, so every request from every instance goes to this one endpoint. Changing it
	/// redirects all later requests.
	/// </summary>
	public static string ServerIP = "http://pull.chatserver.example";
	/// <summary>
	/// Holds the one recipient id of the chat reply being handled. SendChat's success lambda
	/// refills it right before ChatCallBack hands it to TCPManager.
	/// </summary>
	List<int> ToPlayerIDList = new List<int>();
	/// <summary>
	/// Refilled by ChatRoomMessageCallBack. It is cleared before the reply is checked, so it is
	/// empty after a failed request.
	/// </summary>
	public List<ChatMessage> TempChatList = new List<ChatMessage>();
	[HideInInspector]
	public int StageMemberType;
	[HideInInspector]
	public bool isGetFans = false;
	[HideInInspector]
	public int LastFcon;

	#region Card
	/// <summary>
	/// Requests the card list for Type and parses it as the main card list (ListType 1).
	/// UserCardDataList is cleared before sending, so PrevCardCount becomes 0 and the new cards are
	/// numbered from 0.
	/// </summary>
	public void SendType(string Type, Action callBack, Action<short> errorCallBack)
	{
		ListType = 1;
		JSONObject data = new JSONObject();
		data.Add("RequestID", SendTypeRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("Type", Type);
		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());

		AppController.Instance.UserCardDataList.Clear ();

		Request.SendRequest(ServerIP, dataForm, CardInfoCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Shared parser for the card replies of SendType, NewPlayer and SendSetPlayerCardRequest. Each
	/// List entry becomes a Player inside a UserCardData, and ListType then decides where the card
	/// goes. A reply with no List still reaches callBack with nothing added. A non-numeric field,
	/// or a birth string with fewer than three dash-separated parts, throws before callBack is
	/// reached.
	/// </summary>
	void CardInfoCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		if (!RequestSuccess(response, errorCallBack))
			return;
		
		int followCount = 0;
		int blackCount = 0;
		int pos = 0;
		// These two lists are emptied on every successful reply whatever ListType is, so a
		// ListType 1 load also leaves them empty.
		AppController.Instance._FollowList.Clear();
		AppController.Instance._BlackList.Clear();

		// Taken before the loop, so appended cards are numbered after the cards already held. It
		// is non-zero only when the sender did not clear the list, as in NewPlayer.
		PrevCardCount = AppController.Instance.UserCardDataList.Count;

		if (response.ContainsKey("List"))
		{
			JSONArray array = response.GetArray("List");
			for (int i = 0; i < array.Length ; i ++) {
				JSONObject item = array[i].Obj;
				Player tmpPlayer = new Player();
				tmpPlayer.SetPlayerID(int.Parse(item.GetString("PlayerID")));
				tmpPlayer.SetNickname(item.GetString("Name"));
				tmpPlayer.SetGender(int.Parse(item.GetString("Gender")));
				// Birth is expected as year-month-day. For example, "1995-3-7" splits into 1995, 3
				// and 7.
				string[] Birth = item.GetString("Birth").Split(new char[] { '-' });
				tmpPlayer.SetBirthday(int.Parse(Birth[0]), int.Parse(Birth[1]), int.Parse(Birth[2]));
				tmpPlayer.SetLocation(item.GetString("Location"));
				tmpPlayer.SetHeadID(item.GetString("HeadID"));
				tmpPlayer.SetFansNum(int.Parse(item.GetString("FansNum")));
				// Avatar slots are keyed by ItemType names. The Action slot is filled from the
				// AVATAR_IDLE field.
				tmpPlayer.SetAvatar(ItemType.Face.ToString(), int.Parse(item.GetString("AVATAR_FACE")));
				tmpPlayer.SetAvatar(ItemType.Hair.ToString(), int.Parse(item.GetString("AVATAR_HAIR")));
				tmpPlayer.SetAvatar(ItemType.Mustache.ToString(), int.Parse(item.GetString("AVATAR_MUSTACHE")));
				tmpPlayer.SetAvatar(ItemType.Hat.ToString(), int.Parse(item.GetString("AVATAR_HAT")));
				tmpPlayer.SetAvatar(ItemType.Glasses.ToString(), int.Parse(item.GetString("AVATAR_GLASSES")));
				tmpPlayer.SetAvatar(ItemType.Clothes.ToString(), int.Parse(item.GetString("AVATAR_CLOTHES")));
				tmpPlayer.SetAvatar(ItemType.Pants.ToString(), int.Parse(item.GetString("AVATAR_PANTS")));
				tmpPlayer.SetAvatar(ItemType.Dress.ToString(), int.Parse(item.GetString("AVATAR_DRESS")));
				tmpPlayer.SetAvatar(ItemType.Suit.ToString(), int.Parse(item.GetString("AVATAR_SUIT")));
				tmpPlayer.SetAvatar(ItemType.Action.ToString(), int.Parse(item.GetString("AVATAR_IDLE")));

				UserCardData card = new UserCardData();

				// Any string other than the five cases below leaves _FollowStatus at the
				// UserCardData default.
				string FollowState = item.GetString("FollowStatus");
				switch (FollowState)
				{
					case "beFollowed":
						card._FollowStatus = FollowStatus.beFollowed;
						break;
					case "Followed":
						card._FollowStatus = FollowStatus.Followed;
						break;
					case "MutualFollow":
						card._FollowStatus = FollowStatus.MutualFollow;
						break;
					case "UnFollow":
						card._FollowStatus = FollowStatus.UnFollow;
						break;
					case "Black":
						card._FollowStatus = FollowStatus.Black;
						break;
				}
				card.player = tmpPlayer;
				switch (ListType)
				{
					case 1:
						// Blocked players stay out of the main list but are counted, which keeps
						// the numbers of later cards consecutive.
						if (card._FollowStatus == FollowStatus.Black) {
							blackCount ++;
							continue;
						} else {
							// With 10 cards already held and entries normal, Black, normal, the
							// kept cards get Count 10 + 0 - 0 = 10 and 10 + 2 - 1 = 11.
							card.Count = PrevCardCount + i - blackCount;
							AppController.Instance.UserCardDataList.Add(card);
						}
						break;
					case 2:
					// Here the raw string decides, so every status other than "Black", including
					// unknown ones, goes to the follow list. Each of the two lists numbers its
					// cards from 0.
					switch (FollowState)
						{
							case "Black":
								AppController.Instance._BlackList.Add(card);
								card.Count = pos;
								pos++;
								break;
							default:
								AppController.Instance._FollowList.Add(card);
								card.Count = followCount;
								followCount++;
								break;
						}
						break;
					case 3:
						// Overwritten for each entry, so the last entry in List is the one that
						// remains.
						AppController.Instance.ChatPlayer = card;
						break;
					case 4:
						// Clearing before each add leaves only the last entry of List in the
						// collection, and case 5 works the same way.
						AppController.Instance.StagePlayerCard.Clear();
						AppController.Instance.StagePlayerCard.Add(card);
						break;
					case 5:
						AppController.Instance.StageMembersCard.Clear();
						AppController.Instance.StageMembersCard.Add(card);
						break;
				}
			}
		}

		if (callBack != null)
			callBack();
	}
	#endregion

	#region Search
	/// <summary>
	/// isConfirm 0 asks for name suggestions, which VaguenessSearchCallBack handles. Any other
	/// value asks for full player records, which ExactnessSearchCallBack handles. The value is also
	/// sent to the server.
	/// </summary>
	public void SendSearchRequest(string name, int isConfirm, Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", SearchRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("isConfirm", isConfirm);
		data.Add("SearchName", name);
		WWWForm form = new WWWForm();
		form.AddField("data", data.ToString());
		if (isConfirm == 0)
			Request.SendRequest(ServerIP, form, VaguenessSearchCallBack, ErrorCallBack, callBack, errorCallBack);
		else
			Request.SendRequest(ServerIP, form, ExactnessSearchCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Fills SearchNameList with the strings of the Search array. The list is cleared before the
	/// error check, so it is empty after a failed search.
	/// </summary>
	void VaguenessSearchCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		AppController.Instance.SearchNameList.Clear();
		JSONObject response = JSONObject.Parse(dataStr);
		short errorCode = (short)response.GetNumber("ErrorCode");
		if (errorCode > Success)
		{
			if (errorCallBack != null)
				errorCallBack(errorCode);
			return;
		}
		JSONArray data = response.GetArray("Search");
		for (int i = 0; i < data.Length; i++)
        {
            AppController.Instance.SearchNameList.Add(data[i].Str);
        }
		if (callBack != null)
			callBack();
	}

	/// <summary>
	/// Builds cards like CardInfoCallBack, with three differences: birth comes from three separate
	/// fields, the fan count comes from Fans, and blocked players are dropped. SearchResultList is
	/// cleared before the error check.
	/// </summary>
	void ExactnessSearchCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		AppController.Instance.SearchResultList.Clear();
		JSONObject response = JSONObject.Parse(dataStr);
		short errorCode = (short)response.GetNumber("ErrorCode");
		if (errorCode > Success)
		{
			if (errorCallBack != null)
				errorCallBack(errorCode);
			return;
		}
		JSONArray data = response.GetArray("Search");
		for (int i = 0; i < data.Length; i++)
		{
			JSONObject item = data[i].Obj;
			Player tmpPlayer = new Player();
			tmpPlayer.SetPlayerID(int.Parse(item.GetString("PlayerID")));
			tmpPlayer.SetNickname(item.GetString("Name"));
			tmpPlayer.SetGender(int.Parse(item.GetString("Gender")));
			string[] BirthData = new string[] { item.GetString("BirthYear"), item.GetString("BirthMonth"), item.GetString("BirthDay") };
			tmpPlayer.SetBirthday(int.Parse(BirthData[0]), int.Parse(BirthData[1]), int.Parse(BirthData[2]));
			tmpPlayer.SetLocation(item.GetString("Location"));
			tmpPlayer.SetHeadID(item.GetString("HeadID"));
			tmpPlayer.SetFansNum(int.Parse(item.GetString("Fans")));
			tmpPlayer.SetAvatar(ItemType.Face.ToString(), int.Parse(item.GetString("AVATAR_FACE")));
			tmpPlayer.SetAvatar(ItemType.Hair.ToString(), int.Parse(item.GetString("AVATAR_HAIR")));
			tmpPlayer.SetAvatar(ItemType.Mustache.ToString(), int.Parse(item.GetString("AVATAR_MUSTACHE")));
			tmpPlayer.SetAvatar(ItemType.Hat.ToString(), int.Parse(item.GetString("AVATAR_HAT")));
			tmpPlayer.SetAvatar(ItemType.Glasses.ToString(), int.Parse(item.GetString("AVATAR_GLASSES")));
			tmpPlayer.SetAvatar(ItemType.Clothes.ToString(), int.Parse(item.GetString("AVATAR_CLOTHES")));
			tmpPlayer.SetAvatar(ItemType.Pants.ToString(), int.Parse(item.GetString("AVATAR_PANTS")));
			tmpPlayer.SetAvatar(ItemType.Dress.ToString(), int.Parse(item.GetString("AVATAR_DRESS")));
			tmpPlayer.SetAvatar(ItemType.Suit.ToString(), int.Parse(item.GetString("AVATAR_SUIT")));
			tmpPlayer.SetAvatar(ItemType.Action.ToString(), int.Parse(item.GetString("AVATAR_IDLE")));

			UserCardData card = new UserCardData();

			string FollowState = item.GetString("FollowStatus");
			switch (FollowState)
			{
				case "beFollowed":
					card._FollowStatus = FollowStatus.beFollowed;
					break;
				case "Followed":
					card._FollowStatus = FollowStatus.Followed;
					break;
				case "MutualFollow":
					card._FollowStatus = FollowStatus.MutualFollow;
					break;
				case "UnFollow":
					card._FollowStatus = FollowStatus.UnFollow;
					break;
				case "Black":
					card._FollowStatus = FollowStatus.Black;
					break;
			}

			// Count is the entry's position in the reply, taken before blocked entries are
			// dropped, so the numbers can have gaps. Entries normal, Black, normal give Counts 0
			// and 2.
			card.Count = i;
			card.player = tmpPlayer;
			if (card._FollowStatus != FollowStatus.Black) {
				AppController.Instance.SearchResultList.Add(card);
			}
		}

		if (callBack != null)
			callBack();
	}
	#endregion
	/// <summary>
	/// Pages through players of AppController.Instance.CurCardType. Num is the number of cards
	/// already held (0 when refresh is true) and Size is how many to fetch. The list is not cleared
	/// here, so new cards are appended and their numbers continue from PrevCardCount.
	/// </summary>
	public void NewPlayer(Action callBack, Action<short> errorCallBack , int size, bool refresh = false)
	{
		ListType = 1;
		JSONObject data = new JSONObject();
		data.Add("RequestID", SendNewPlayer);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("Type", AppController.Instance.CurCardType);
		data.Add("Num", refresh ? 0 : AppController.Instance.UserCardDataList.Count);
		data.Add("Size", size);
		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());

		Request.SendRequest(ServerIP, dataForm, CardInfoCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	#region StageToFollow

	/// <summary>
	/// Asks to follow RoomID. The reply is only checked by CommonCallBack.
	/// </summary>
	public void SendFollowStage(int RoomID, Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", FollowStageRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("RoomID", RoomID);
		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, CommonCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	public void GetFollowStageList(Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", FollowStageList);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, FollowStageListCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Replaces MyStages with one ChatRoom per RoomList entry. Clearing happens after the error
	/// check, so a failed request keeps the previous list.
	/// </summary>
	void FollowStageListCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		short errorCode = (short)response.GetNumber("ErrorCode");
		if (errorCode > Success)
		{
			if (errorCallBack != null)
				errorCallBack(errorCode);
			return;
		}
		AppController.Instance.MyStages.Clear();
		JSONArray roomList = response.GetArray("RoomList");
		for (int i = 0; i < roomList.Length; i++)
		{
			JSONObject item = roomList[i].Obj;
			ChatRoom tmp = new ChatRoom()
			{
				ID = (int)item.GetNumber("RoomID"),
				Name = item.GetString("RoomName"),
				Online = (int)item.GetNumber("RoomOnline"),
				MaxLimit = (int)item.GetNumber("RoomMax"),
				RoomHeadID = item.GetString("RoomCoverSmall"),
				RoomBG = item.GetString("RoomBg"),
				RoomCardBG = item.GetString("RoomCoverBig")
			};
			AppController.Instance.MyStages.Add(tmp);
		}

		if (callBack != null)
			callBack();
	}
	#endregion

	#region Chat
	/// <summary>
	/// Content goes through AppController.Instance.TransferString before sending, and
	/// GetChatCallBack undoes it with RollbackTransfer. The sender's head id and nickname travel
	/// with the message.
	/// </summary>
	public void SendChat(Action callBack, Action<short> errorCallBack, int ToPlayerID, string content, int ActionID = 0, int GiftID = 0 )
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", SendChatRequest);
		data.Add("FromID", DataManager.player.GetPlayerID());
		data.Add("ToID", ToPlayerID);
		data.Add("Content", AppController.Instance.TransferString(content));
		data.Add("ActionID", ActionID);
		data.Add("GiftID", GiftID);
		data.Add("HeadID", DataManager.player.GetHeadID() );
		data.Add("Name", DataManager.player.GetNickname());

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		// The success handler is a lambda that captures ToPlayerID. It resets the shared
		// ToPlayerIDList to that single recipient just before ChatCallBack runs, so the list names
		// the recipient of the reply being handled even when another send came later.
		Request.SendRequest(ServerIP, dataForm, (dataStr, cb, ecb) => { ToPlayerIDList.Clear(); ToPlayerIDList.Add(ToPlayerID); ChatCallBack(dataStr, cb, ecb); }, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// On success it stores the HP and FCoin from the reply on the local player, tells TCPManager
	/// about the recipient held in ToPlayerIDList, and then calls callBack.
	/// </summary>
	void ChatCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		short errorCode = (short)response.GetNumber("ErrorCode");
		if (errorCode > Success && errorCallBack != null)
		{
			errorCallBack(errorCode);
			return;
		}

		int hp = (int)response.GetNumber("HP");
		int fCoin = (int)response.GetNumber("FCoin");
		int sp = (int)response.GetNumber("SP");
		DataManager.player.SetHp(hp);
		DataManager.player.SetFCoin(fCoin);
		// The TCP notice goes out only after the HTTP send succeeded and the balances were
		// updated.
		TCPManager.TcpInstance.SendMessage(ToPlayerIDList);
		if (callBack != null)
			callBack();
	}

	/// <summary>
	/// Fetches pending chat messages for the local player. MyCallBack also calls it, with null
	/// callbacks, whenever TCP pushes a message notice.
	/// </summary>
	public void SendGetChat(Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", GetChatRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());

		Request.SendRequest(ServerIP, dataForm, GetChatCallBack, ErrorCallBack, callBack ,errorCallBack);
	}

	/// <summary>
	/// For each Chat entry addressed to the local player, it adds a MessageInfo to
	/// ContactController.MessageList, flags ChatController when the sender is the partner of the
	/// open chat, and adds the chat through AppController.Instance.AddChat.
	/// </summary>
	void GetChatCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		Debug.LogError("收到聊天：" + response);
		short errorCode = (short)response.GetNumber("ErrorCode");
		if (errorCode > Success)
		{
			if (errorCallBack != null)
				errorCallBack(errorCode);
			return;
		}
		JSONArray data = response.GetArray("Chat");
		for (int i = 0; i < data.Length; i++)
		{
			JSONObject item = data[i].Obj;
			int FromID = (int)item.GetNumber("FromID");
			int ToID = (int)item.GetNumber("ToID");
			int ActionID = (int)item.GetNumber("ActionID"); 
			string Content = AppController.Instance.RollbackTransfer(item.GetString("Content")); 
			string SendTime = item.GetString("SendTime");
			int GiftID = (int)item.GetNumber("GiftID");
			int SP = (int)item.GetNumber("SP");
			int FCoin = (int)item.GetNumber("FCoin");
			string Name = item.GetString("Name");
			string HeadID = item.GetString("HeadID");
			int Type = (int)item.GetNumber("Type");
			// Entries for any other recipient are dropped, so the last AddChat argument is true
			// for every entry that gets past this line.
			if(ToID != DataManager.player.GetPlayerID())
				continue ;

			MessageInfo tempInfo = new MessageInfo
			{
				ChatPlayerID =(FromID== DataManager.player.GetPlayerID()? ToID : FromID),
				Content = Content,
				HeadID = HeadID,
				Name = Name,
				NewNum = (FromID == DataManager.player.GetPlayerID() ? 0 : 1),
				Time = SendTime,
				Notice = true,
				Type = Type,
			};
			ContactController.MessageList.Add(tempInfo);

			ChatMessagePVP chat = new ChatMessagePVP
			{
				FromID = FromID, 
				ToID = ToID,
				ActionID = ActionID, 
				Content = Content, 
				SendTime = SendTime,
				GiftID = GiftID,
				SP = SP,
				FCoin = FCoin,
				Name = Name
			};
			// If several entries in one batch come from the open chat's partner, NewChat ends up
			// holding the last of them. This method only ever sets GotNewChat, never resets it.
			if (ChatController.ChatInfo != null && FromID == ChatController.ChatInfo.player.GetPlayerID())
			{
				ChatController.NewChat = chat;
				ChatController.GotNewChat = true;
			}
			AppController.Instance.AddChat(FromID, ToID, Name, Content,HeadID, ActionID, GiftID, ToID == DataManager.player.GetPlayerID(), Type);
		}

		if (callBack != null)
			callBack();
	}
	#endregion

	#region Follow
	/// <summary>
	/// Requests cards for the ids in ID, sent as IDList, and parses them with CardInfoCallBack.
	/// ListType is not set here, so the caller has to set it first to choose where the cards go.
	/// UserCardDataList and CardModelList are emptied before sending.
	/// </summary>
	public void SendSetPlayerCardRequest(Action callBack, Action<short> errorCallBack, string ID ,int banner = 0)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", CardRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("IDList", ID);
		data.Add("Banner", banner);

		AppController.Instance.UserCardDataList.Clear();
		AppController.Instance.CardModelList.Clear();

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, CardInfoCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	#endregion
	/// <summary>
	/// The public setter lets other code replace the singleton without going through Awake.
	/// </summary>
	public static NetworkManager Instance
	{
		get { return _instance; }
		set { _instance = value; }
	}

	/// <summary>
	/// The newest NetworkManager wins. A different existing instance has its whole GameObject
	/// destroyed, and this one takes its place and survives scene loads.
	/// </summary>
	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(_instance.gameObject);
		}
		_instance = this;
		DontDestroyOnLoad(this.gameObject);
	}

	/// <summary>
	/// Shared transport-failure handler. It runs reSend first and then close, skips either one when
	/// null, and ignores errorStr.
	/// </summary>
	void ErrorCallBack(string errorStr, Action reSend, Action close)
	{
		if (reSend != null)
			reSend();
		if (close != null)
			close();
	}

	/// <summary>
	/// Only an ErrorCode exactly equal to Success (1) counts as success. Any other value, 0
	/// included, is passed to errorCallBack when one is given, and false is returned.
	/// </summary>
	bool RequestSuccess(JSONObject data, Action<short> errorCallBack)
	{
		short errorCode = (short)data.GetNumber("ErrorCode");
		bool isSuccess = (errorCode == Success);
		if (!isSuccess && errorCallBack != null)
			errorCallBack(errorCode);
		
		return isSuccess;
	}

	#region Chat

	/// <summary>
	/// Fetches the recent chat of RoomID into TempChatList. The caller supplies no error callback;
	/// tempErrorCallBack only logs the code.
	/// </summary>
	public void SendChatRoomMessageRequest(Action serviceCallBack , int RoomID)
    {
        JSONObject data = new JSONObject();
        data.Add("RequestID", ChatRoomMessageRequest);
        data.Add("PlayerID", DataManager.player.GetPlayerID());
        data.Add("RoomID", RoomID);
        WWWForm dataForm = new WWWForm();
        dataForm.AddField("data", data.ToString());
        Request.SendRequest(ServerIP, dataForm, ChatRoomMessageCallBack, ErrorCallBack, serviceCallBack, tempErrorCallBack);
    }

    void tempErrorCallBack(short errorcode)
    {
        Debug.LogError("Error: " + errorcode);
    }

    /// <summary>
    /// From, Type and Time arrive as strings and are parsed, while Flag is read as a number. A
    /// non-numeric string throws before callBack is reached.
    /// </summary>
    void ChatRoomMessageCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
    {
        TempChatList.Clear();

        JSONObject response = JSONObject.Parse(dataStr);
        if (!RequestSuccess(response, errorCallBack))
            return;

        JSONArray array = response.GetArray("RoomChat");
        for (int i = 0; i < array.Length; i++)
        {
            ChatMessage tmp = new ChatMessage();
            JSONObject item = array[i].Obj;

            tmp.FromID = int.Parse(item.GetString("From"));
            tmp.Type = short.Parse(item.GetString("Type"));
            tmp.Flag = (short)item.GetNumber("Flag");
            tmp.content = item.GetString("Content");
            tmp.Name = item.GetString("Name");
            tmp.TimeStamp = int.Parse(item.GetString("Time"));

            TempChatList.Add(tmp);
        }
        if (callBack != null)
            callBack();
    }

    #endregion

    #region Signin
    /// <summary>
    /// Sends the mobile number, the password and the stored device token, or an empty string when
    /// PlayerPrefs has no Token. SigninCallBack completes the login.
    /// </summary>
    public void SendSignin(string mobile, string password, Action serviceCallBack, Action<short> serviceErrorCallBack)
	{
		JSONObject request = new JSONObject();
		request.Add("RequestID", SigninRequest);
		request.Add("Mobile", mobile);
		request.Add("Password", password);
		request.Add("DeviceToken", PlayerPrefs.HasKey("Token")? PlayerPrefs.GetString("Token") : string.Empty);
		WWWForm form = new WWWForm();
		form.AddField("data", request.ToString());

		Request.SendRequest(ServerIP, form, SigninCallBack, ErrorCallBack, serviceCallBack, serviceErrorCallBack);
	}

	/// <summary>
	/// Shared success handler for mobile sign-in, registration and both third-party paths. It fills
	/// DataManager from the one reply (account, player, chat rooms). Only after that does it read
	/// the player id and connect TCP, with MyCallBack receiving pushed commands.
	/// </summary>
	void SigninCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		if (!RequestSuccess(response, errorCallBack))
			return;

		DataManager.Instance.InitializeAccountInfo(response); 
		DataManager.Instance.InitializePlayerData(response);
        DataManager.Instance.InitializeChatRoomList(response);
		TCPManager.TcpInstance.ConnectToServer(DataManager.player.GetPlayerID(), TCPManager.m_ServerHost, TCPManager.m_ServerPort, new TcpCallback(MyCallBack));
		if (callBack != null)
			callBack();
	}
	/// <summary>
	/// Runs TCPManager's processing once per physics step for as long as this object exists.
	/// </summary>
	void FixedUpdate()
	{
		TCPManager.TcpInstance.TcpProcess();
	}
	/// <summary>
	/// The personal and the system push notices trigger the same SendGetChat with no callbacks.
	/// Other command ids are ignored.
	/// </summary>
	void MyCallBack(int CmdId)
	{
		switch (CmdId)
		{
			case TCPManager.PushMessagesResponse:
				Debug.Log("拉取个人消息");
				SendGetChat(null, null);
				break;
			case TCPManager.PushSystemMessagesResponse:
				Debug.Log("拉取系统消息");
				SendGetChat(null, null);
				break;
			default:
				break;
		}
	}
	#endregion

	#region Feedbak
	/// <summary>
	/// Every handler is null, so the caller learns nothing about the outcome.
	/// </summary>
	public void SubmitFeedback(string Feedback)
	{
		JSONObject request = new JSONObject();
		request.Add("RequestID", SendFeedback);
		request.Add("PlayerID", DataManager.player.GetPlayerID());
		request.Add("Text", Feedback);
		WWWForm form = new WWWForm();
		form.AddField("data", request.ToString());

		Request.SendRequest(ServerIP, form, null, null, null, null);
	}

	/// <summary>
	/// Sends the report type, id and reason. The reply is only checked by CommonCallBack.
	/// </summary>
	public void SendReport(int ReportType ,int ReportID ,int ReportReason , Action callBack, Action<short> errorCallBack)
	{
		JSONObject request = new JSONObject();
		request.Add("RequestID", ReportRequest);
		request.Add("PlayerID", DataManager.player.GetPlayerID());
		request.Add("ReportType", ReportType);
		request.Add("ReportID", ReportID);
		request.Add("ReportReason", ReportReason);
		WWWForm form = new WWWForm();
		form.AddField("data", request.ToString());

		Request.SendRequest(ServerIP, form, CommonCallBack, ErrorCallBack, callBack, errorCallBack);
	}
	#endregion

	#region getStage member
	/// <summary>
	/// Requests short player records for the ids in IDs, with no PlayerID of the sender. Set
	/// StageMemberType before calling, because GetStageMembers reads it when the reply arrives.
	/// </summary>
	public void SendStageMember(string IDs, Action callBack, Action<short> errorCallBack)
	{
		JSONObject request = new JSONObject();
		request.Add("RequestID", StageMemberRequest);
		request.Add("IDList", IDs);
		WWWForm form = new WWWForm();
		form.AddField("data", request.ToString());

		Request.SendRequest(ServerIP, form, GetStageMembers, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Each List entry becomes a Player that holds only id, nickname, gender and head id.
	/// </summary>
	void GetStageMembers(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		if (!RequestSuccess(response, errorCallBack))
			return;
		// Only type 1 empties the list first. Type 2 appends to whatever is already there.
		if (StageMemberType == 1)
		{
			StageSettingCtrl.StageMembersList.Clear();
		}

		JSONArray array = response.GetArray("List");
		for (int i = 0; i < array.Length; i++)
		{
			JSONObject item = array[i].Obj;
			Player tmpPlayer = new Player();
			tmpPlayer.SetPlayerID(int.Parse(item.GetString("PlayerID")));
			tmpPlayer.SetNickname(item.GetString("Nickname"));
			tmpPlayer.SetGender(int.Parse(item.GetString("Gender")));
			tmpPlayer.SetHeadID(item.GetString("HeadID"));
			switch (StageMemberType)
			{
				case 1:
				case 2:
					StageSettingCtrl.StageMembersList.Add(tmpPlayer);
					// The ContainsKey check turns this into an upsert, so a repeated PlayerID
					// replaces the cached Player instead of making Dictionary.Add throw.
					if (StageSettingCtrl.ChatHeadInfoDic.ContainsKey(tmpPlayer.GetPlayerID()))
						StageSettingCtrl.ChatHeadInfoDic[tmpPlayer.GetPlayerID()] = tmpPlayer;
					else
						StageSettingCtrl.ChatHeadInfoDic.Add(tmpPlayer.GetPlayerID(), tmpPlayer);
					break;
				case 3:
					if (StageSettingCtrl.ChatHeadInfoDic.ContainsKey(tmpPlayer.GetPlayerID()))
						StageSettingCtrl.ChatHeadInfoDic[tmpPlayer.GetPlayerID()] = tmpPlayer;
					else
						StageSettingCtrl.ChatHeadInfoDic.Add(tmpPlayer.GetPlayerID(), tmpPlayer);
					break;
				case 4:
					if (ContactController.HeadSexDic.ContainsKey(tmpPlayer.GetPlayerID()))
						ContactController.HeadSexDic[tmpPlayer.GetPlayerID()] = tmpPlayer;
					else
						ContactController.HeadSexDic.Add(tmpPlayer.GetPlayerID(), tmpPlayer);
					break;
				default:
					break;
			}

		}

		if (callBack != null)
			callBack();
	}
	#endregion

	#region Get VCode
	/// <summary>
	/// Requests a verification code for the mobile number already saved in PlayerPrefs under
	/// Mobile. Sign is GetMD5 of that number followed by AddKey, and the area code is fixed at +86.
	/// </summary>
	public void SendGetVCode(Action callBack, Action<short> errorCallBack)
	{
		string sign = PlayerPrefs.GetString("Mobile") + AddKey;
		JSONObject data = new JSONObject();
		data.Add("RequestID", VcodeRequest);
		data.Add("Sign", AppController.GetMD5(sign));
		data.Add("AreaCode", "+86");
		data.Add("Mobile", PlayerPrefs.GetString("Mobile"));
		
		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, VCodeCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Shared by the sign-up, forgot-password and phone-binding code requests. It saves the
	/// returned code and expiry to PlayerPrefs under VCode and Expiry. If DataManager.player is
	/// null it creates an empty one, so later code such as SendRegisterRequest has an object to
	/// read.
	/// </summary>
	void VCodeCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		if (!RequestSuccess(response, errorCallBack))
			return;
		
		string Vcode = response.GetString("Vcode");
		int expiry = (int)response.GetNumber("Expiry");

		if (DataManager.player == null)
			DataManager.player = new Player();
		PlayerPrefs.SetString("VCode", Vcode);
		PlayerPrefs.SetInt("Expiry", expiry);

		if (callBack != null)
			callBack();
	}
	#endregion

	#region Register
	/// <summary>
	/// Reads Mobile and Password from PlayerPrefs and the profile fields from DataManager.player,
	/// which must not be null. A successful reply is handled exactly like a sign-in.
	/// </summary>
	public void SendRegisterRequest(Action callBack, Action<short> errorCallBack)
	{
		string sign = PlayerPrefs.GetString("Mobile") + AddKey;
		JSONObject data = new JSONObject();
		data.Add("RequestID", RegisterRequest);
		data.Add("Sign", AppController.GetMD5(sign));
		data.Add("Mobile", PlayerPrefs.GetString("Mobile"));
		data.Add("Password", PlayerPrefs.GetString("Password"));
		data.Add("Gender", DataManager.player.GetGender());
		data.Add("Nickname", DataManager.player.GetNickname());
		data.Add("HeadID", DataManager.player.GetHeadID());
		data.Add("Channel", AppController.CurrentChannel);
		data.Add("DeviceToken", PlayerPrefs.HasKey("Token") ? PlayerPrefs.GetString("Token") : string.Empty);
		Birth Bir = DataManager.player.GetBirthday();
		// The parts are joined without padding. Year 1995, month 3 and day 7 give 1995-3-7, the
		// shape CardInfoCallBack splits on '-'.
		data.Add("Birthday", Bir.Year + "-" + Bir.Month + "-" + Bir.Day);

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, SigninCallBack, ErrorCallBack, callBack, errorCallBack);
	}
	#endregion

	#region 3rd Party Login   
	/// <summary>
	/// Platform 1 reads the platform id from one PlayerPrefs key, and any other value reads it from
	/// the other key. The registration, login and binding requests make the same choice.
	/// </summary>
	public void SendCheckThirdLogin(Action callBack, Action<short> errorCallBack , int Platform)
	{
		string key = (Platform == 1 ? "QQ" : "WeChat");
		JSONObject data = new JSONObject();
		data.Add("RequestID", Check3rdLoginRequest);
		data.Add("Platform", Platform);
		data.Add("Platform_id", PlayerPrefs.GetString(key));

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());

		Request.SendRequest(ServerIP, dataForm, CheckThirdLoginBack, ErrorCallBack, callBack, errorCallBack);
	}
	/// <summary>
	/// Registers an account for the stored third-party id using the profile held in
	/// DataManager.player. Success goes through SigninCallBack.
	/// </summary>
	public void SendThirdLoginReg(Action callBack, Action<short> errorCallBack, int Platform)
	{
		string key = (Platform == 1 ? "QQ" : "WeChat");
		JSONObject data = new JSONObject();
		data.Add("RequestID", Reg3rdLoginRequest);
		data.Add("Platform", Platform);
		data.Add("Platform_id", PlayerPrefs.GetString(key));
		data.Add("Gender", DataManager.player.GetGender());
		data.Add("Nickname", DataManager.player.GetNickname());
		data.Add("HeadID", DataManager.player.GetHeadID());
		data.Add("Channel", AppController.CurrentChannel);
		data.Add("DeviceToken", PlayerPrefs.HasKey("Token") ? PlayerPrefs.GetString("Token") : string.Empty);
		Birth Bir = DataManager.player.GetBirthday();
		data.Add("Birthday", Bir.Year + "-" + Bir.Month + "-" + Bir.Day);

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, SigninCallBack, ErrorCallBack, callBack, errorCallBack);
	}
	/// <summary>
	/// Logs in with the stored third-party id. The request JSON is written to the log before
	/// sending.
	/// </summary>
	public void SendLoginThirdLogin(Action callBack, Action<short> errorCallBack , int Platform)
	{
		string key = (Platform == 1 ? "QQ" : "WeChat");
		JSONObject data = new JSONObject();
		data.Add("RequestID", Login3rdLoginRequest);
		data.Add("Platform", Platform);
		data.Add("Platform_id", PlayerPrefs.GetString(key));

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Debug.Log(data.ToString());
		Request.SendRequest(ServerIP, dataForm, SigninCallBack, ErrorCallBack, callBack, errorCallBack);
	}
	/// <summary>
	/// Passes only when ErrorCode is 1 and, if the reply has a Success field, that field is also 1.
	/// A reply without a Success field passes.
	/// </summary>
	void CheckThirdLoginBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		short errorCode = (short)response.GetNumber("ErrorCode");
		if (!RequestSuccess(response, errorCallBack))
			return;
		if (response.ContainsKey("Success"))
		{
			short success = (short)response.GetNumber("Success");
			if(success != 1)
			{
				// errorCode must equal Success at this point, so the code handed to errorCallBack
				// here is 1.
				errorCallBack (errorCode);
				return;
			}
		}

		if (callBack != null)
			callBack();
	}
	#endregion

	#region Follow
	/// <summary>
	/// The int parameter Action hides the System.Action type inside this method and is sent
	/// unchanged. The reply's Status string is stored in AppController.Instance.Followstate.
	/// </summary>
	public void SendFollow(Action callBack, Action<short> errorCallBack, int PlayerID ,  int Action = 0)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", FollowRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("FollowID", PlayerID);
		data.Add("Action", Action);
		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, FollowCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	void FollowCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		if (!RequestSuccess(response, errorCallBack))
			return;
		string State = response.GetString("Status");

		AppController.Instance.Followstate = State;
		if (callBack != null)
			callBack();
	}

	public void SendFans(Action callBack, Action<short> errorCallBack)
	{
		isGetFans = false;
		JSONObject data = new JSONObject();
		data.Add("RequestID", FansRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, FansCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Rebuilds FollowList, FansList and BlackList from the Follow, Fans and Black arrays. Each
	/// array keeps only the statuses that match its list, so a Fans entry with Status Followed is
	/// dropped. The lists are cleared only after the success check.
	/// </summary>
	void FansCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		if (!RequestSuccess(response, errorCallBack))
			return;
		AppController.Instance.FollowList.Clear();
		AppController.Instance.FansList.Clear();
		AppController.Instance.BlackList.Clear();
		JSONArray followArray = response.GetArray("Follow");
		JSONArray fansArray = response.GetArray("Fans");
		JSONArray blackArray = response.GetArray("Black");
		for (int i = 0; i < followArray.Length; i++)
		{
			JSONObject item = followArray[i].Obj;
			FollowInfo tempInfo = new FollowInfo
			{
				Gender = int.Parse(item.GetString("Gender")),
				Name = item.GetString("Name"),
				PlayerID = int.Parse(item.GetString("PlayerID")),
				HeadID = item.GetString("HeadID")
			};

			string state = item.GetString("Status");
			switch (state)
			{
				case "Followed":
					tempInfo.Status = FollowStatus.Followed;
					AppController.Instance.FollowList.Add(tempInfo);
					break;
				case "MutualFollow":
					tempInfo.Status = FollowStatus.MutualFollow;
					AppController.Instance.FollowList.Add(tempInfo);
					break;
			}
		}
		for (int i = 0; i < fansArray.Length; i++)
		{
			JSONObject item = fansArray[i].Obj;
			FollowInfo tempInfo = new FollowInfo
			{
				Gender = int.Parse(item.GetString("Gender")),
				Name = item.GetString("Name"),
				PlayerID = int.Parse(item.GetString("PlayerID")),
				HeadID = item.GetString("HeadID")
			};

			string state = item.GetString("Status");
			switch (state)
			{
				case "MutualFollow":
					tempInfo.Status = FollowStatus.MutualFollow;
					AppController.Instance.FansList.Add(tempInfo);
					break;
				case "beFollowed":
					tempInfo.Status = FollowStatus.beFollowed;
					AppController.Instance.FansList.Add(tempInfo);
					break;
			}
		}
		for (int i = 0; i < blackArray.Length; i++)
		{
			JSONObject item = blackArray[i].Obj;
			FollowInfo tempInfo = new FollowInfo
			{
				Gender = int.Parse(item.GetString("Gender")),
				Name = item.GetString("Name"),
				PlayerID = int.Parse(item.GetString("PlayerID")),
				HeadID = item.GetString("HeadID")
			};

			string state = item.GetString("Status");
			switch (state)
			{
				case "Black":
					tempInfo.Status = FollowStatus.Black;
					AppController.Instance.BlackList.Add(tempInfo);
					break;
			}
		}
		// Set only once all three arrays are parsed, so a parse exception leaves it false.
		isGetFans = true;
		if (callBack != null)
			callBack();
	}
	#endregion

	#region Common request
	/// <summary>
	/// Uploads the local profile, with the birthday written unpadded as year-month-day.
	/// </summary>
	public void SendPlayerInfo(Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", UpdatePlayerInfoRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("Nickname", DataManager.player.GetNickname());
		data.Add("Birthday", DataManager.player.GetBirthday().Year + "-" + DataManager.player.GetBirthday().Month + "-" + DataManager.player.GetBirthday().Day);
		data.Add("Location", DataManager.player.GetLocation());
		data.Add("HeadID", DataManager.player.GetHeadID());

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, CommonCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Unlike SendGetVCode it sends no Sign and no area code. VCodeCallBack stores the reply.
	/// </summary>
	public void SendGetForgotPwdVCode(string Mobile, Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", GetForgotPwdVcode);
		data.Add("Mobile", Mobile);

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, VCodeCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	public void SendSetNewPwd(string Mobile, string NewPwd, Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", SubmitSetNewPwd);
		data.Add("Mobile", Mobile);
		data.Add("NewPass", NewPwd);

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, CommonCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Success handler for requests whose reply carries nothing but ErrorCode.
	/// </summary>
	void CommonCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		if (!RequestSuccess(response, errorCallBack))
			return;

		if (callBack != null)
			callBack();
	}

	public void SendSetNewName(string NickName, Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", SubmitNewNickName);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("NewName", NickName);

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, CommonCallBack, ErrorCallBack, callBack, errorCallBack);
	}
	#endregion

	#region ShoppingCart

	/// <summary>
	/// Runs only while ShoppingCartController.Instance exists; otherwise it logs and returns
	/// without calling either callback. Each cart value adds one BuyItems entry with its ID and
	/// Quantity, and the dictionary keys are not sent.
	/// </summary>
	public void SendShopping(Dictionary<int, CartItem> CartDic, Action callBack, Action<short> errorCallBack)
	{
		if (ShoppingCartController.Instance == null)
		{
			Debug.LogError("You are not in shop scene (" + Application.loadedLevelName + ")!");
			return;
		}

		JSONArray BuyItems = new JSONArray();
		foreach (var item in CartDic.Values)
		{
			JSONObject buyItem = new JSONObject();
			buyItem.Add("ItemID", item.ID);
			buyItem.Add("Quantity", item.Quantity);
			BuyItems.Add(buyItem);
		}

		JSONObject request = new JSONObject();
		request.Add("RequestID", BuyRequest);
		request.Add("PlayerID", DataManager.player.GetPlayerID());
		request.Add("BuyItems", BuyItems);

		WWWForm form = new WWWForm();
		form.AddField("data", request.ToString());
		Request.SendRequest(ServerIP, form, ShoppingCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Stores the FCoin balance from the reply through SetNewFCoin.
	/// </summary>
	void ShoppingCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		if (!RequestSuccess(response, errorCallBack))
			return;
		int FCoin = (int)response.GetNumber("FCoin");
		DataManager.player.SetNewFCoin(FCoin);
		if (callBack != null)
			callBack();
	}
	#endregion

	#region SaveAvatar
	/// <summary>
	/// Uploads every avatar slot of the local player. The Action slot goes out under Idle, the
	/// counterpart of AVATAR_IDLE read in CardInfoCallBack. There is no success handler and no
	/// caller callbacks.
	/// </summary>
	public void SendSaveAvatar()
	{
		JSONObject avatar = new JSONObject();
		avatar.Add("Face", DataManager.player.GetAvatarID(ItemType.Face.ToString()));
		avatar.Add("Hair", DataManager.player.GetAvatarID(ItemType.Hair.ToString()));
		avatar.Add("Mustache", DataManager.player.GetAvatarID(ItemType.Mustache.ToString()));
		avatar.Add("Hat", DataManager.player.GetAvatarID(ItemType.Hat.ToString()));
		avatar.Add("Glasses", DataManager.player.GetAvatarID(ItemType.Glasses.ToString()));
		avatar.Add("Clothes", DataManager.player.GetAvatarID(ItemType.Clothes.ToString()));
		avatar.Add("Pants", DataManager.player.GetAvatarID(ItemType.Pants.ToString()));
		avatar.Add("Dress", DataManager.player.GetAvatarID(ItemType.Dress.ToString()));
		avatar.Add("Suit", DataManager.player.GetAvatarID(ItemType.Suit.ToString()));
		avatar.Add("Idle", DataManager.player.GetAvatarID(ItemType.Action.ToString()));

		JSONObject data = new JSONObject();
		data.Add("RequestID", SaveAvatarRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("Avatar", avatar);

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, null, ErrorCallBack, null, null);
	}
	#endregion

	#region Binding
	/// <summary>
	/// The same signed request as SendGetVCode, but with BindPhoneVCodeRequest. VCodeCallBack
	/// stores the reply.
	/// </summary>
	public void SendBindingGetVCode(Action callBack, Action<short> errorCallBack)
	{
		string sign = PlayerPrefs.GetString("Mobile") + AddKey;
		JSONObject data = new JSONObject();
		data.Add("RequestID", BindPhoneVCodeRequest);
		data.Add("Sign", AppController.GetMD5(sign));
		data.Add("AreaCode", "+86");
		data.Add("Mobile", PlayerPrefs.GetString("Mobile"));

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, VCodeCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Binds the mobile number saved in PlayerPrefs to the current player, using the given
	/// password.
	/// </summary>
	public void SendBindPhoneRequest(string Pwd ,Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", BindPhoneRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("AreaCode", "+86");
		data.Add("Mobile", PlayerPrefs.GetString("Mobile"));
		data.Add("Password", Pwd);

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, CommonCallBack, ErrorCallBack, callBack, errorCallBack);
	}

	/// <summary>
	/// Binds the stored third-party id, chosen by Platform as in SendCheckThirdLogin, to the
	/// current player.
	/// </summary>
	public void SendBindThirdParty(int Platform , Action callBack, Action<short> errorCallBack)
	{
		string key = (Platform == 1 ? "QQ" : "WeChat");
		JSONObject data = new JSONObject();
		data.Add("RequestID", BindThirdPartyAccount);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("Platform", Platform);
		data.Add("Platform_id", PlayerPrefs.GetString(key));

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, CommonCallBack, ErrorCallBack, callBack, errorCallBack);
	}
	#endregion

	#region FX

	/// <summary>
	/// Updates the local cart through SetCart before sending, so the local cart changes even if the
	/// request fails. Only ErrorCallBack is attached, and ShopType is sent as the enum member's
	/// name.
	/// </summary>
	public void SendSaveShoppingCart(int ItemID, int Quantity, ShopType Type)
	{
		DataManager.player.SetCart(ItemID, Quantity, Type);
		JSONObject data = new JSONObject();
		data.Add("RequestID", SaveCartRequest);
		data.Add("PlayerID", DataManager.player.GetPlayerID());
		data.Add("ItemID", ItemID);
		data.Add("ItemNum", Quantity);
		data.Add("ShopType", Type.ToString());

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, null, ErrorCallBack, null, null);
	}

	public void SendGetMoney(Action callBack, Action<short> errorCallBack)
	{
		JSONObject data = new JSONObject();
		data.Add("RequestID", GetMoney);
		data.Add("PlayerID", DataManager.player.GetPlayerID());

		WWWForm dataForm = new WWWForm();
		dataForm.AddField("data", data.ToString());
		Request.SendRequest(ServerIP, dataForm, GetMoneyCallBack, ErrorCallBack,  callBack, errorCallBack);
	}

	/// <summary>
	/// LastFcon keeps the balance from before this reply. With 100 before and FCoin 150 in the
	/// reply, LastFcon is 100 and the player holds 150, so the change of 50 can be derived.
	/// </summary>
	void GetMoneyCallBack(string dataStr, Action callBack, Action<short> errorCallBack)
	{
		JSONObject response = JSONObject.Parse(dataStr);
		if (!RequestSuccess(response, errorCallBack))
			return;

		LastFcon = DataManager.player.GetFCoin();
		int FCoin = (int)response.GetNumber("FCoin");
		DataManager.player.SetNewFCoin(FCoin);
		if(callBack != null)
			callBack();
	}

	#endregion
}
