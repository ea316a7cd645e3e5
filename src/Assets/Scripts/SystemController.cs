/*
 * Runs the settings scene. The main menu's buttons slide the main panel out to the left and the
 * chosen sub-panel in from the right, and back buttons reverse this. Sub-panels are found in
 * PanelDictionary by the clicked button's name. OpenPanel remembers which one is out, so
 * ReturnMainPanel knows what to slide back. Other buttons clear chat files, log out, submit
 * feedback, or open the report panel as a software report.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class SystemController : MonoBehaviour {

    public GameObject BackButton;
    public MainView MainPanel;
    public AccountView AccountPanel;
    public NewMessageView NewMessagePanel;
    public AboutView AboutPanel;
    public AboutView AboutTalvoTo;
    public GameObject HelpBackBtn,HelpPanel;
    public GameObject SubmitBtn;
    public GameObject BindPanel;
    public GameObject BindSucessPanel;
    public SelectReport ReportPanel;
    public ReportSucess ReportSucess;
    public UIInput Input;

	void Start () {
        AddEvent();
        // Invoke runs Init after a short delay rather than inside Start.
        Invoke("Init", 0.001f);
	}
    void Init()
    {
        // Keys must equal the names of the main panel's buttons, because ChangePanel looks panels
        // up by go.name. An unmatched name throws KeyNotFoundException, and running Init twice
        // would throw on duplicate keys.
        PanelDictionary.Add("Account",AccountPanel.gameObject);
        PanelDictionary.Add("NewMessage", NewMessagePanel.gameObject);
        PanelDictionary.Add("About", AboutPanel.gameObject);
        PanelDictionary.Add("Version", AboutTalvoTo.gameObject);
        PanelDictionary.Add("Help", HelpPanel);

        AccountPanel.gameObject.SetActive(false);
        NewMessagePanel.gameObject.SetActive(false);
        AboutPanel.gameObject.SetActive(false);
        AboutTalvoTo.gameObject.SetActive(false);
        BindPanel.SetActive(false);
        HelpPanel.SetActive(false);
        BindSucessPanel.SetActive(false);
        ReportPanel.gameObject.SetActive(false);
        ReportSucess.gameObject.SetActive(false);
    }
    void AddEvent()
    {
        UIEventListener.Get(BackButton).onClick = OnClickBackButton;
        UIEventListener.Get(MainPanel.AccountButton).onClick = ChangePanel;
        UIEventListener.Get(MainPanel.NewMessageButton).onClick = ChangePanel;
        UIEventListener.Get(MainPanel.HelpButton).onClick = ChangePanel;
        UIEventListener.Get(MainPanel.AboutButton).onClick = ChangePanel;
        UIEventListener.Get(MainPanel.DeleteMessageButton).onClick = OnClickDeleteMessageButton;
        UIEventListener.Get(MainPanel.ExitButton).onClick = OnClickExitButton;
        UIEventListener.Get(AccountPanel.ExitBtn).onClick = OnClickExitButton;
        UIEventListener.Get(AccountPanel.BackButton).onClick = ReturnMainPanel;
        UIEventListener.Get(NewMessagePanel.BackButton).onClick = ReturnMainPanel;
        UIEventListener.Get(AboutPanel.BackButton).onClick = ReturnMainPanel;
        UIEventListener.Get(AboutTalvoTo.BackButton).onClick = ReturnAbout;
        UIEventListener.Get(AboutPanel.ServiceAgreementBtn).onClick = CheckService;
        UIEventListener.Get(SubmitBtn).onClick = ClickSubmitBtn;
        UIEventListener.Get(HelpBackBtn).onClick = ReturnMainPanel;
        UIEventListener.Get(AboutPanel.ReportBtn).onClick = ClickReport;
    }
    void OnClickBackButton(GameObject go)
    {
        AppController.LoadLevel("MainScene");
    }

    void ReturnMainPanel(GameObject go)
    {
        AppController.Instance.WaitMoveInPanel(MainPanel.gameObject, new Vector3(-650, 0, 0), Vector3.zero);
        // OpenPanel must already have been set by ChangePanel. While it is null, the dictionary
        // lookup throws.
        AppController.Instance.WaitMoveOutPanel(PanelDictionary[OpenPanel], Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0));
    }


    /// <summary>
    /// Name of the sub-panel currently shown, set by ChangePanel and read by ReturnMainPanel.
    /// </summary>
    private string OpenPanel;
    private Dictionary<string, GameObject> PanelDictionary = new Dictionary<string, GameObject>();
    void ChangePanel(GameObject go)
    {
        // The feedback text is cleared each time any sub-panel opens.
        Input.value = string.Empty;
        AppController.Instance.WaitMoveOutPanel(MainPanel.gameObject, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0, 0));
        AppController.Instance.WaitMoveInPanel(PanelDictionary[go.name], new Vector3(650, 0, 0), Vector3.zero);
        OpenPanel = go.name;
    }
    void CheckService(GameObject go)
    {
        // The service-agreement view slides over About without changing OpenPanel, so going back
        // from About still returns to the main panel.
        AppController.Instance.WaitMoveOutPanel(AboutPanel.gameObject, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0, 0));
        AppController.Instance.WaitMoveInPanel(AboutTalvoTo.gameObject, new Vector3(650, 0, 0), Vector3.zero);
    }
    void ReturnAbout(GameObject go)
    {
        AppController.Instance.WaitMoveInPanel(AboutPanel.gameObject, new Vector3(-650, 0, 0), Vector3.zero);
        AppController.Instance.WaitMoveOutPanel(AboutTalvoTo.gameObject, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0));
    }

    void OnClickDeleteMessageButton(GameObject go) {
        AppController.Instance.ShowConfirmTips("是否清除所有聊天记录？", ClearMessage,"确定","取消");
    }

    void ClearMessage(GameObject go) {
        // Both files are per player, named with the player ID under persistentDataPath. For
        // example, ID 42 gives ChatMessage42.txt and ChatXML42.txt.
        string messagePath = Application.persistentDataPath + "/ChatMessage" + DataManager.player.GetPlayerID() + ".txt";
        if (File.Exists(messagePath)) {
            File.Delete(messagePath);
        }
        string xmlPath = Application.persistentDataPath + "/ChatXML" + DataManager.player.GetPlayerID() + ".txt";
        if (File.Exists(xmlPath)) {
            File.Delete(xmlPath);
        }
        AppController.Instance.CloseConfirmTips(go);
    }

    public void OnClickExitButton(GameObject go)
    {
        AppController.Instance.ShowConfirmTips("是否退出当前账号？",EnterExit,"确定","取消");
    }
    public void EnterExit(GameObject go)
    {
        // Stored login details are deleted before the persistent controllers are destroyed and the
        // login scene loads.
        PlayerPrefs.DeleteKey("LastLoginWay");
        PlayerPrefs.DeleteKey("Mobile");
        PlayerPrefs.DeleteKey("Password");
        PlayerPrefs.DeleteKey("QQ");
        PlayerPrefs.DeleteKey("WeChat");
        Destroy(AppController.Instance.gameObject);
        Destroy(OriginController.Instance.gameObject);
        Application.LoadLevelAsync("LoginScene");
        TCPManager.TcpInstance.Close();
    }

    void ClickSubmitBtn(GameObject go)
    {
        // Empty input sends nothing and stays on the help panel.
        if (Input.value == string.Empty)
        {
            return;
        }
        NetworkManager.Instance.SubmitFeedback(Input.value);
        // ReturnMainPanel ignores its argument and slides out whichever panel OpenPanel names.
        ReturnMainPanel(HelpBackBtn);
        AppController.Instance.ShowTips("提交成功！");
    }
    void ClickReport(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(AboutPanel.gameObject, Vector3.zero, new Vector3(-650 * transform.root.localScale.y, 0, 0));
        AppController.Instance.WaitMoveInPanel(ReportPanel.gameObject, new Vector3(650, 0, 0), Vector3.zero);
        // Type 3 selects the software label in SelectReport, and the ID is set to zero for this
        // case.
        ReportPanel.ReportType = 3;
        ReportPanel.ReportID = 0;
    }
}
