using UnityEngine;

public class StageListController : MonoBehaviour {

    public GameObject BackBtn;
    public GameObject CardBtn;

    public GameObject ListParent;
    public GameObject ListPrefab;

	void Start () {
        AddEvent();
	}

    private void AddEvent()
    {
        UIEventListener.Get(BackBtn).onClick = OnClickBack;
        UIEventListener.Get(CardBtn).onClick = ClickCardBtn;
    }

    private void OnClickBack(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0f, 0f));
    }

    void ClickCardBtn(GameObject go)
    {
        gameObject.SetActive(false);
        RoomListController.Instance.CardObject.SetActive(true);
    }

    public void Init()
    {
        foreach (Transform child in ListParent.transform)
        {
            if (child != ListParent.transform)
            {
                Destroy(child.gameObject);
            }
        }

        int startY = 358;
        foreach (ChatRoom temp in DataManager.Instance.ChatRoomList)
        {
            GameObject obj = NGUITools.AddChild(ListParent, ListPrefab);
            obj.transform.localPosition = new Vector3(0, startY);
            startY -= 138;
            StageListItem temp2 = obj.GetComponent<StageListItem>();
            temp2.Room = temp;
            temp2.LikeIcon.SetActive(temp.Follow);
            temp2.NameLabel.text = temp.Name;
            temp2.NumLabel.text = temp.Online + "/" + temp.MaxLimit;
            AppController.Instance.LoadTexture(temp2.HeadTex, temp.RoomHeadID, 1, 1);
            UIEventListener.Get(temp2.IntoBtn).onClick = IntoRoom;
        }
    }

    private void IntoRoom(GameObject go)
    {
        StageListItem temp = go.GetComponentInParent<StageListItem>();
        StageController.CurrentRoom = temp.Room;
        StageSettingCtrl.StageMembers.Clear();
        StageSettingCtrl.ChatHeadInfoDic.Clear();
        ChatRoomManager.Instance.ConnectToServer(DataManager.player.GetPlayerID(), StageController.CurrentRoom.ID, ConnectCallBack);
    }

    void ConnectCallBack(int CmdID)
    { 
        AppController.LoadLevel("RoomScene");
    }
}
