/*
 * Shows the list view of chat rooms. Init rebuilds one row per entry in
 * DataManager.Instance.ChatRoomList. Entering a room sets StageController.CurrentRoom, clears the
 * static member caches and connects to the chat server. RoomScene loads when the connection
 * callback arrives.
 */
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
        // Slides the panel out by 650 to the right, scaled by the root's x scale.
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0f, 0f));
    }

    /// <summary>
    /// Switches to the card view by hiding this panel and showing the card object.
    /// </summary>
    void ClickCardBtn(GameObject go)
    {
        gameObject.SetActive(false);
        RoomListController.Instance.CardObject.SetActive(true);
    }

    /// <summary>
    /// Removes the old rows, then places new ones 138 apart from y 358 down: 358, 220, 82, and so
    /// on. The count label reads online/max, for example "12/50".
    /// </summary>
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
        foreach (ChatRoom room in DataManager.Instance.ChatRoomList)
        {
            GameObject obj = NGUITools.AddChild(ListParent, ListPrefab);
            obj.transform.localPosition = new Vector3(0, startY);
            startY -= 138;
            StageListItem item = obj.GetComponent<StageListItem>();
            item.Room = room;
            item.LikeIcon.SetActive(room.Follow);
            item.NameLabel.text = room.Name;
            item.NumLabel.text = room.Online + "/" + room.MaxLimit;
            AppController.Instance.LoadTexture(item.HeadTex, room.RoomHeadID, 1, 1);
            UIEventListener.Get(item.IntoBtn).onClick = IntoRoom;
        }
    }

    /// <summary>
    /// The click comes from the row's IntoBtn, so the StageListItem is found on a parent. The
    /// member list and head cache are cleared so data from the previous room is not reused.
    /// </summary>
    private void IntoRoom(GameObject go)
    {
        StageListItem item = go.GetComponentInParent<StageListItem>();
        StageController.CurrentRoom = item.Room;
        StageSettingCtrl.StageMembers.Clear();
        StageSettingCtrl.ChatHeadInfoDic.Clear();
        ChatRoomManager.Instance.ConnectToServer(DataManager.player.GetPlayerID(), StageController.CurrentRoom.ID, ConnectCallBack);
    }

    /// <summary>
    /// The command ID is ignored; any connection callback loads RoomScene.
    /// </summary>
    void ConnectCallBack(int CmdID)
    { 
        AppController.LoadLevel("RoomScene");
    }
}
