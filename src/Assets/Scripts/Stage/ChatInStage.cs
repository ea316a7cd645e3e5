/*
 * Shows one chat message with its sender's name, time and head. Clicking the head requests the
 * sender's player card by FromID. On success it opens the user list scene, and on failure it shows
 * the error code as a tip.
 */
using UnityEngine;

public class ChatInStage : MonoBehaviour {
    public UILabel Name;
    public UILabel Time;
    public UITexture Head;
    public UISprite HeadCircle;
    public UILabel Message;
    public UISprite MessageBG;
    public GameObject HeadBtn;

    public int FromID;
    public bool SetHead = false;

    void Start() {
        UIEventListener.Get(HeadBtn).onClick = ClickHeadBtn;
    }

    void ClickHeadBtn(GameObject go) {
        NetworkManager.Instance.ListType = 4;
        NetworkManager.Instance.SendSetPlayerCardRequest(GetInfoCallBack, ErrorCallBack, FromID.ToString(),0);
    }

    void GetInfoCallBack() {
        // The value 4 here matches the ListType of 4 set before the request.
        AppController.Instance.TalvoToShowCard = 4;
        AppController.LoadLevel("UserListScene");
    }

    void ErrorCallBack(short errorcode) {
        AppController.Instance.ShowTips(errorcode.ToString());
    }
}
