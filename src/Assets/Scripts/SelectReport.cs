/*
 * Report-reason screen. Every toggle in Reports calls ConfirmReport, which takes the first checked
 * toggle's index as the reason and asks for confirmation. The confirmation's wording depends on
 * ReportType. On confirm, SendReport sends ReportType, ReportID and the reason. Success closes the
 * dialog, clears the toggles and slides in the success panel.
 */
using UnityEngine;

public class SelectReport : MonoBehaviour {

    public UIToggle[] Reports = new UIToggle[6];
    public GameObject BackBtn;
    public GameObject BackPanel;
    public ReportSucess ReportSucessPanel;

    public int ReportType,ReportID;
    int ReportReason;
    void Start()
    {
        foreach (var item in Reports)
        {
            EventDelegate.Add(item.onChange, ConfirmReport);
        }
        UIEventListener.Get(BackBtn).onClick = ClickBackBtn;
    }
    void ClickBackBtn(GameObject go)
    {
        AppController.Instance.WaitMoveInPanel(BackPanel, new Vector3(-650, 0, -600), new Vector3(0, 0, -600 * transform.root.localScale.z));
        AppController.Instance.WaitMoveOutPanel(gameObject, new Vector3(0, 0, -600), new Vector3(650 * transform.root.localScale.y, 0, -600 * transform.root.localScale.z));
    }
    void ConfirmReport()
    {
        string Type = string.Empty;
        for (int i = 0; i < Reports.Length; i++)
        {
            if (Reports[i].value)
            {
                // The reason sent is the toggle's index in Reports, so reordering the array
                // changes what is reported.
                ReportReason = i;
                // Types 1, 2 and 3 pick the user, stage and software labels. Any other ReportType
                // leaves the label empty.
                switch (ReportType)
                {
                    case 1:
                        Type="用户";
                        break;
                    case 2:
                        Type = "舞台";
                        break;
                    case 3:
                        Type = "软件";
                        break;
                    default:
                        break;
                }
                AppController.Instance.ShowConfirmTips("确认举报该"+Type+"吗？",ReportThis,"确定","取消");
                // Only the first checked toggle is used. onChange also fires when a toggle is
                // unchecked, and with none checked no dialog appears.
                break;
            }
        }
    }

    void ReportThis(GameObject go)
    {
        NetworkManager.Instance.SendReport(ReportType, ReportID, ReportReason, ReportSucess, ErrorCallBack);
    }

    void ReportSucess()
    {
        AppController.Instance.CloseConfirmTips(BackBtn);
        // Clearing the toggles fires onChange again, but since none is checked, ConfirmReport
        // shows nothing.
        foreach (UIToggle item in Reports)
        {
            item.value = false;
        }
        AppController.Instance.WaitMoveInPanel(ReportSucessPanel.gameObject, new Vector3(640, 0, -600), new Vector3(0, 0, -600 * transform.root.localScale.z));
        AppController.Instance.WaitMoveOutPanel(gameObject, new Vector3(0, 0, -600), new Vector3(-650 * transform.root.localScale.x, 0, -600 * transform.root.localScale.z),0.2f);
    }
    void ErrorCallBack(short errorcode)
    {
        AppController.Instance.ShowTips(errorcode.ToString());
    }
}
