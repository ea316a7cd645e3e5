/*
 * Runs the stage queue. The local player asks to go up, receives a queue position and waits.
 * Whenever a turn begins, for them or for someone else, a stage model is built and animated. The
 * ChatRoomManager callbacks only store values and set flags. Update applies them in a fixed order:
 * up-success, my turn, new turn, then show over. ShowOver is public, so another component can end
 * a turn by setting it; the StageAnimEvents on each model gets this controller as its Parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpStageController : MonoBehaviour 
{
    public SendChatController SendChat;

    private Animator AnimCtrl;
    public Transform Stage;
    public GameObject SendUpButton;
    public GameObject WaitingButton;
    public GameObject Loading;
    public GameObject Acting;
    public UILabel LineLabel;
    /// <summary>
    /// Queue position from the up-success callback, shown in LineLabel.
    /// </summary>
    private int m_Index;
    private bool m_UpSuccess=false;
    private bool m_MyTurn = false;
    private bool m_NewTurn = false;
    private int m_NewPlayerID;
    private int m_ActionID;
    private short m_NewGender;
    /// <summary>
    /// Avatar parts for another player's model; NewTurn replaces it with the passed dictionary
    /// reference, not a copy.
    /// </summary>
    private Dictionary<string, int> ManDic = new Dictionary<string, int>();
	public static bool bReady = false;
    public bool ShowOver=false;
    private GameObject model;
    /// <summary>
    /// ID of the player now on stage; only when it is the local player does SetTurnOver report the
    /// show as finished.
    /// </summary>
    private int m_ShowingID;
	
    // Use this for initialization
    void Awake() 
    {
        Init();
        AddEvent();
        bReady = true;
    }

    private void Init()
    {
        Loading.SetActive(false);
        WaitingButton.SetActive(false);
        Acting.SetActive(false);
        ChatRoomManager.Instance.TurnPush(MyTurn);
        ChatRoomManager.Instance.ChangePush(NewTurn);
        ChatRoomManager.Instance.UpPush(UpSuccessCallBack);
    }

    private void MyTurn()
    {
        m_MyTurn = true;
    }

    private void NewTurn(int PlayerID, int ActionID, Dictionary<string, int> AvatarDic, short Gender)
    {
        m_NewTurn = true;
        m_NewPlayerID = PlayerID;
        m_ActionID = ActionID;
        m_NewGender = Gender;
        ManDic.Clear();
        ManDic = AvatarDic;
    }

    private void AddEvent()
    {
        UIEventListener.Get(SendUpButton).onClick = SendUp;
    }

    private void SendUp(GameObject go)
    {
        Loading.SetActive(true);
        // Loading stays visible until SetUpSuccess or SetMyTurn hides it.
        ChatRoomManager.Instance.SendUpRequest(DataManager.player.GetStageActionID());
    }

    private void UpSuccessCallBack(int index)
    {
        m_Index = index;
        m_UpSuccess = true;
    }

    private void SetUpSuccess()
    {
        m_UpSuccess = false;
        Loading.SetActive(false);
        SendUpButton.SetActive(false);
        WaitingButton.SetActive(true);
        Acting.SetActive(false);
        LineLabel.gameObject.SetActive(true);
        LineLabel.text = m_Index.ToString();
    }

    /// <summary>
    /// If the local player is waiting, the queue label drops by one, for example from "3" to "2";
    /// int.Parse needs the label to hold a number. The previous model is replaced: gender 1 uses
    /// StageMale and anything else uses StageFemale, and the avatar comes from ManDic.
    /// </summary>
    private void SetNewTurn()
    {
        m_ShowingID = m_NewPlayerID;
        if (WaitingButton.activeSelf)
        {
            LineLabel.text = (int.Parse(LineLabel.text) - 1).ToString();
        }
        m_NewTurn = false;
        if (model != null)
        {
            Destroy(model);
        }
        model = NGUITools.AddChild(Stage.gameObject, m_NewGender == 1 ? DataManager.Instance.StageMale : DataManager.Instance.StageFemale);
        DataManager.Instance.LoadAvatar(model, ManDic);
        StageAnimEvents script = model.GetComponent<StageAnimEvents>();
        script.Parent = this;
        script.SetAnim(m_ActionID);
    }

    /// <summary>
    /// Announces the local player in chat, switches the buttons to the acting state, and builds the
    /// model from the player's own avatar and stage action.
    /// </summary>
    private void SetMyTurn()
    {
        m_ShowingID = DataManager.player.GetPlayerID();
        SendChat.SendChat("后面的朋友！前面的朋友！看向我！大声呼喊我的名字 —— " + DataManager.player.GetNickname() + "！");
        m_MyTurn = false;
        SendUpButton.SetActive(false);
        Loading.SetActive(false);
        LineLabel.gameObject.SetActive(false);
        WaitingButton.SetActive(true);
        Acting.SetActive(true);        
        if (model != null)
        {
            Destroy(model);
        }
        model = NGUITools.AddChild(Stage.gameObject, DataManager.player.IsMale() ? DataManager.Instance.StageMale : DataManager.Instance.StageFemale);
        DataManager.Instance.LoadAvatar(model);
        StageAnimEvents script = model.GetComponent<StageAnimEvents>();
        script.Parent = this;
        script.SetAnim(DataManager.player.GetStageActionID());
    }

    /// <summary>
    /// Clears the flag first so this runs once. Only for the local player's show does it send the
    /// show-over request and restore the go-up button.
    /// </summary>
    private void SetTurnOver()
    {
        ShowOver = false;
        if (m_ShowingID == DataManager.player.GetPlayerID())
        {
            ChatRoomManager.Instance.SendShowOverRequest();
            Acting.SetActive(false);
            LineLabel.gameObject.SetActive(true);
            SendUpButton.SetActive(true);
            WaitingButton.SetActive(false);
        }
    }

    /// <summary>
    /// If both turn flags are set in one frame, SetMyTurn runs before SetNewTurn, and the latter's
    /// model replaces the former's.
    /// </summary>
    void Update()
    {
        if (m_UpSuccess)
        {
            SetUpSuccess();
        }
        if (m_MyTurn)
        {
            SetMyTurn();
        }
        if (m_NewTurn)
        {
            SetNewTurn();
        }
        if (ShowOver)
        {
            SetTurnOver();
        }
    }
}
