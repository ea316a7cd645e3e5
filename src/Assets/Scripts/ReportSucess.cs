/*
 * Success panel shown after a report is sent. Both buttons slide it out to the right while sliding
 * another panel in from the left. BackBtn returns to the report list, and FinishBtn goes to that
 * list's BackPanel.
 */
using UnityEngine;

public class ReportSucess : MonoBehaviour {

    public GameObject BackBtn,FinishBtn;
    public SelectReport ReportPanel;

	void Start () {
        UIEventListener.Get(BackBtn).onClick = BackToReport;
        UIEventListener.Get(FinishBtn).onClick = FinishBack;
	}

    void BackToReport(GameObject go)
    {
        // The target offsets are multiplied by the root transform's scale, so the distances follow
        // the scene's scale.
        AppController.Instance.WaitMoveInPanel(ReportPanel.gameObject,new Vector3(-650,0,-600),new Vector3(0,0,-600*transform.root.localScale.z));
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650* transform.root.localScale.y,0,-600 * transform.root.localScale.z));
    }
    void FinishBack(GameObject go)
    {
        AppController.Instance.WaitMoveInPanel(ReportPanel.BackPanel, new Vector3(-650, 0, -600), new Vector3(0, 0, -600 * transform.root.localScale.z));
        AppController.Instance.WaitMoveOutPanel(gameObject, new Vector3(0, 0, -650), new Vector3(650 * transform.root.localScale.y, 0, -600 * transform.root.localScale.z));
    }
}
