/*
 * Drives a timed chat wall: Start connects ChatWallManager with mChatCallback, and FixedUpdate
 * pumps ChatWallProcess every physics step, which is where callbacks are delivered. The callback
 * only sets fields and flags: countdown parts, online count, scroll speed, and canCanTime,
 * cancaninput and canCloseinput. Three coroutines started in Start poll those flags once a second,
 * then run the countdown, open the input menu, or start the closing timer. Wall messages become
 * labels drifting down the screen; leaving closes the connection and loads MainScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatWallController : MonoBehaviour
{
	public GameObject noperson,
		InputMenu,
		BackButton;
	public UILabel TitleLabel;
	public UILabel Hours;
	public UILabel Minutes;
	public UILabel Seconds;
	public UILabel[] labelpre;
	public GameObject PreParent,
		TxTPanel;
	public UILabel TxtLabel;
	public GameObject ExitButton;
	public UILabel OnlineNum;
	public UILabel TimekeepingLabel;
	public UIInput MessageValue;
	public GameObject SendMessageButton;
	int iDay,
		iHours,
		iMinutes,
		iSeconds;
	string onlinenum;
	bool canCanTime = false;
	public bool cancaninput;
	public bool canCloseinput = false;
	public static string m_ServerHost = "wall.host.example";
	public static int m_ServerPort = 7777;
	public NetWorkCloseController NetClose;
	/// <summary>
	/// Cleared by Back, so a disconnect callback (type -1) during exit does not pop the reconnect
	/// dialog.
	/// </summary>
	bool CanShowTxt = true;
	public float Speed = 20f;
	public GameObject BGWhite;
	void Start()
	{
		ChatWallManager.Instance.ConnectToServer(DataManager.player.GetPlayerID(), m_ServerHost, m_ServerPort,
			mChatCallback);
		Init();
		AddEvent();
		StartCoroutine(CanTimekeeping());
		StartCoroutine(ieCanInput());
		StartCoroutine(ieClose());
	}

	IEnumerator CanTimekeeping()
	{
		while (!canCanTime)
		{
			yield return new WaitForSeconds(1f);
		}

		BGWhite.SetActive(false);
		StartCoroutine(ChangeTime());
	}

	IEnumerator ieCanInput()
	{
		while (!cancaninput)
		{
			yield return new WaitForSeconds(1f);
		}
		
		BGWhite.SetActive(false);
		CanInPut();
	}

	IEnumerator ieClose()
	{
		while (!canCloseinput)
		{
			yield return new WaitForSeconds(1f);
		}
		
		// Duplicates TimekeepingLabel under PreParent at its origin and repoints the field at the
		// copy, so TimeKeeping updates the copy.
		GameObject labelCopy = NGUITools.AddChild(PreParent, TimekeepingLabel.gameObject);
		labelCopy.transform.localPosition = Vector3.zero;
		TimekeepingLabel = labelCopy.GetComponent<UILabel>();
		StartCoroutine(TimeKeeping());
	}

	private void Init()
	{
		PreParent.SetActive(false);
		InputMenu.SetActive(false);
	}

	public void CanInPut()
	{
		noperson.SetActive(false);
		InputMenu.SetActive(true);
		PreParent.SetActive(true);
		InputMenu.transform.localPosition = new Vector3(0f, -200f, 0f);
		iTween.MoveTo(InputMenu, Vector3.zero, 0.3f);
	}

	public void SignCanInput()
	{
		cancaninput = true;
	}

	private void CloseInPut()
	{
		InputMenu.SetActive(false);
		PreParent.SetActive(false);
		TxTPanel.SetActive(true);
	}

	/// <summary>
	/// Reads the starting count from the label text, which must parse as an integer, then counts
	/// down one per second; "10" gives ten seconds before the input closes and TxTPanel shows.
	/// </summary>
	IEnumerator TimeKeeping()
	{
		yield return new WaitForFixedUpdate();
		int SurplusTime = int.Parse(TimekeepingLabel.text);
		while (SurplusTime > 0)
		{
			SurplusTime--;
			yield return new WaitForSeconds(1f);
			TimekeepingLabel.text = SurplusTime.ToString();
		}
		CloseInPut();
	}

	private void AddEvent()
	{
		UIEventListener.Get(BackButton).onClick = OnClickBack;
		UIEventListener.Get(ExitButton).onClick = OnClickExit;
		UIEventListener.Get(SendMessageButton).onClick = OnClickSendMessageButton;

		UIEventListener.Get(NetClose.RightButton).onClick = OnClickAgain;
		UIEventListener.Get(NetClose.LeftButton).onClick = OnClickExit;
	}

	/// <summary>
	/// Reconnects with the same id, host, port and callback, then hides the dialog.
	/// </summary>
	void OnClickAgain(GameObject go)
	{
		ChatWallManager.Instance.ConnectToServer(DataManager.player.GetPlayerID(), m_ServerHost, m_ServerPort, mChatCallback);
		NetClose.gameObject.SetActive(false);
	}

	public void SendMeeage()
	{
		OnClickSendMessageButton(null);
	}

	public void OnClickSendMessageButton(GameObject go)
	{
		if (MessageValue.value == string.Empty)
			return;
		ChatWallManager.Instance.SendRequest(MessageValue.value);
		MessageValue.value = string.Empty;
	}

	private void OnClickBack(GameObject go)
	{
		CanShowTxt = false;
		OnClickExit(null);
	}

	private void OnClickExit(GameObject go)
	{
		ChatWallManager.Instance.Close();
		AppController.LoadLevel("MainScene");
	}

	/// <summary>
	/// Counts down one second per tick. At zero seconds it opens input if hours and minutes are
	/// also zero; otherwise it takes a minute, borrowing an hour when minutes go negative, and
	/// resets seconds to 60 so the next tick shows 59.
	/// </summary>
	IEnumerator ChangeTime()
	{
		Hours.text = iHours.ToString();
		Minutes.text = iMinutes.ToString();
		Seconds.text = iSeconds.ToString();
		while (true)
		{
			yield return new WaitForSeconds(1f);
			iSeconds--;
			Seconds.text = iSeconds.ToString().PadLeft(2,'0');
			if (iSeconds <= 0)
			{
				if (iMinutes <= 0 && iHours <= 0)
				{
					CanInPut();
					yield break;
				}
				iMinutes--;
				Minutes.text = iMinutes.ToString();
				if (iMinutes < 0)
				{
					iHours--;
					Hours.text = iHours.ToString();
					iMinutes = 59;
					Minutes.text = iMinutes.ToString();
				}
				iSeconds = 60;
			}
		}
		
	}

	private void FixedUpdate()
	{
		ChatWallManager.Instance.ChatWallProcess();
		OnlineNum.text = onlinenum;
	}

	void mChatCallback(string str, int type)
	{
		// Type codes: -1 disconnect, 0 wall text, 1 seconds until input opens, 2 online count, 3
		// start closing, 4 drift duration.
		switch (type)
		{
			case -1:
				if (CanShowTxt)
					NetClose.gameObject.SetActive(true);
				break;
			case 0:
				// Random.Range with int bounds picks index 0, 1 or 2, so labelpre needs at least
				// three entries; the label drifts from y 568 to y -1 over Speed seconds.
				GameObject WhisperTem = NGUITools.AddChild(PreParent, labelpre[Random.Range(0,3)].gameObject);
				WhisperTem.GetComponent<UILabel>().text = str;
				WhisperTem.transform.localPosition = new Vector3(0f, 568f, 0f);
				iTween.MoveTo(WhisperTem, new Vector3(0f, -1f, 0f), Speed);
				break;
			case 1:
				// Splits the seconds into parts: 3725 gives 1 hour, then 125 leaves 2 minutes and
				// 5 seconds. Zero or less opens input straight away.
				int allseconds = int.Parse(str);
				if (allseconds <= 0)
					cancaninput = true;
				else
				{
					iHours = allseconds/3600;
					allseconds = allseconds - iHours*3600;
					iMinutes = allseconds/60;
					allseconds = allseconds - iMinutes*60;
					iSeconds = allseconds;
					canCanTime = true;

				}
				break;
			case 2:
				onlinenum = str;
				break;
			case 3:
				canCloseinput = true;
				break;
			case 4:
				Speed = float.Parse(str);
				break;
			default:
				break;
		}
	}
}
