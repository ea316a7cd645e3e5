/*
 * Backs the options panel of the one-to-one chat: Init labels the follow and blacklist buttons
 * from ChatController.ChatInfo's follow status, and those buttons call NetworkManager.SendFollow
 * with mode 0 or 2 for that player. Their callbacks relabel both buttons from
 * AppController.Instance.Followstate. Report picks the partner by ChatFromTalvoTo, gives its id to
 * the report panel and swaps the panels; Back restores the chat avatars and the tip label state
 * saved in the static open.
 */
using UnityEngine;
using System.Collections.Generic;

public class OptionController : MonoBehaviour
{

	public GameObject ADDButton;
	public GameObject BlackButton;
	public GameObject ReportButton;
	public GameObject BackButton;
	public UILabel ADDLabel;
	public UILabel BlackLaebl;
	/// <summary>
	/// Written by ChatController when the panel opens; Back uses it to restore TipLabel's
	/// visibility.
	/// </summary>
	public static bool open = false;
	public SelectReport ReportPanel;
	UserCardData CurChat;
	private static Dictionary<string, int> dq;
	private void Start()
	{
		ADDEvent();
	}

	/// <summary>
	/// Must run after ChatController has set ChatInfo; Followed and MutualFollow both count as
	/// following.
	/// </summary>
	public void Init()
	{
		ADDLabel.text = ChatController.ChatInfo._FollowStatus == FollowStatus.Followed ||
			ChatController.ChatInfo._FollowStatus == FollowStatus.MutualFollow
			? "取消关注"
			: "关注他";
		BlackLaebl.text = ChatController.ChatInfo._FollowStatus == FollowStatus.Black
			? "从黑名单中释放"
			: "加入黑名单";
	}

	private void ADDEvent()
	{
		UIEventListener.Get(ADDButton).onClick = OnClickADDButton;
		UIEventListener.Get(BlackButton).onClick = OnClickBlackButton;
		UIEventListener.Get(ReportButton).onClick = OnClickReportButton;
		UIEventListener.Get(BackButton).onClick = OnClickBackButton;
	}

	private void OnClickADDButton(GameObject go)
	{
		// One button for follow and unfollow; the state the server returns in Followstate decides
		// which texts and tip FollowCallBack shows.
		NetworkManager.Instance.SendFollow(FollowCallBack, ErrorCallBack, ChatController.ChatInfo.player.GetPlayerID(), 0);
	}

	private void FollowCallBack()
	{
		// Gender 1 picks one pronoun; any other value picks the other. Unmatched states fall to
		// default, the unfollowed case.
		switch (AppController.Instance.Followstate)
		{
			case "Followed":
				AppController.Instance.ShowTips("已经关注" + (ChatController.ChatInfo.player.GetGender() == 1 ? "他" : "她") +
					"了呦 , 今后可以亲密无间了呢");
				ADDLabel.text = "取消关注";
				BlackLaebl.text = "加入黑名单";
				break;
			case "MutualFollow":
				AppController.Instance.ShowTips("已经关注" + (ChatController.ChatInfo.player.GetGender() == 1 ? "他" : "她") +
					"了呦 , 偷偷告诉你这货早就关注你的一举一动了呢");
				ADDLabel.text = "取消关注";
				BlackLaebl.text = "加入黑名单";
				break;
			case "Black":
				AppController.Instance.ShowTips("这货早就把你拉黑了！不要妄想了！");
				ADDLabel.text = "关注";
				BlackLaebl.text = "从黑名单中释放";
				break;
			default:
				AppController.Instance.ShowTips("以后再也不关注" + (ChatController.ChatInfo.player.GetGender() == 1 ? "他" : "她") + "了！");
				ADDLabel.text = "关注";
				BlackLaebl.text = "加入黑名单";
				break;
		}
	}

	private void OnClickBlackButton(GameObject go)
	{
		NetworkManager.Instance.SendFollow(BlackCallBack, ErrorCallBack, ChatController.ChatInfo.player.GetPlayerID(), 2);
		// The follow text is reset before the blacklist reply arrives.
		ADDLabel.text = "关注";
	}

	private void BlackCallBack()
	{
		if (AppController.Instance.Followstate == "Black")
			AppController.Instance.ShowTips("拉黑" + (ChatController.ChatInfo.player.GetGender() == 1 ? "他" : "她") + "了！ 从今以后形同陌路");
		BlackLaebl.text = AppController.Instance.Followstate == "Black"
			? "从黑名单中释放"
			: "加入黑名单";
	}

	private void OnClickReportButton(GameObject go)
	{
		ReportPanel.ReportType = 1;
		// Same sources as ChatController.Init, except that source 2 here reads
		// AppController.ChatPlayer; other values leave CurChat as it was.
		switch (AppController.Instance.ChatFromTalvoTo)
		{
			case 0:
				CurChat = AppController.Instance.UserCardDataList[AppController.Instance.TalvoToIndex];
				break;
			case 1:
				CurChat = AppController.Instance.SearchResultList[AppController.Instance.SearchIndex];
				break;
			case 2:
				CurChat = AppController.Instance.ChatPlayer;
				break;
			case 3:
				CurChat = AppController.Instance._FollowList[AppController.Instance.FollowIndex];
				break;
			case 4:
				CurChat = AppController.Instance.StagePlayerCard[0];
				break;
			case 5:
				CurChat = AppController.Instance.StageMembersCard[0];
				break;
			default:
				break;
		}

		ReportPanel.ReportID = CurChat.player.GetPlayerID();
		// The report panel slides in from x 650 while this panel slides out to x 650.
		AppController.Instance.WaitMoveInPanel(ReportPanel.gameObject,
			new Vector3(650f, 0f, -800f),
			new Vector3(0f, 0f, -800f * transform.root.localScale.z), 0.2f);

		AppController.Instance.WaitMoveOutPanel(gameObject,
			new Vector3(0f, 0f, -800f * transform.root.localScale.z),
			new Vector3(650f, 0f, -800f * transform.root.localScale.z), 0.2f);
	}

	private void ErrorCallBack(short errorcode)
	{
		AppController.Instance.ShowTips(ConfigManager.Instance.ErrorDictionary[errorcode]);
	}

	private void OnClickBackButton(GameObject go)
	{
		// Finds ChatController on the main camera, the object this code assumes it is attached to.
		var chat = Camera.main.GetComponent<ChatController>();
		chat.MyModelParent.SetActive(true);
		chat.PVPModelParent.SetActive(true);
		
		chat.TipLabel.gameObject.SetActive(open);
		AppController.Instance.WaitMoveOutPanel(gameObject,
		new Vector3(0f, 0f, -800f),
		new Vector3(650f * transform.root.localScale.x, 0f, -800f * transform.root.localScale.z), 0.2f);
	
    }
}
