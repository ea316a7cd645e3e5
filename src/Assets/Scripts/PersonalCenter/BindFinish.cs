/*
 * Clicking the finish button slides the account view in from the left, slides this panel out to
 * the right, and then refreshes the account view's buttons.
 */
using UnityEngine;

public class BindFinish : MonoBehaviour {
    public AccountView _AccountView;
    public UILabel InfoLabel;

    public GameObject FinishBtn;

    void Start () {
        UIEventListener.Get(FinishBtn).onClick = ClickFinishBtn;
	}
	
	void ClickFinishBtn(GameObject go) {
        AppController.Instance.WaitMoveInPanel(_AccountView.gameObject, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
        // The exit offset scales with the root's x scale, so at a root scale of 0.5 the panel ends
        // 325 units to the right.
        AppController.Instance.WaitMoveOutPanel(this.gameObject, Vector3.zero, new Vector3(650 * this.transform.root.localScale.x, 0, 0), 0.2f);
        _AccountView.SetBtn();

    }

}
