/*
 * Handles the card-view buttons of the room screen. The back button loads the main scene, the list
 * button slides in the room list panel, and the follow button toggles follow on the room shown by
 * _RoomCardView. On success, the card in CardCtrl with that room ID has its Follow flag flipped
 * locally.
 */
using UnityEngine;

public class StageCardController : MonoBehaviour
{
    public GameObject BackBtn;
    public GameObject ListBtn;
    public GameObject FollowBtn;

    public UILabel FollowLabel;
    public UISprite FollowSprite;

    public RoomMoveController CardCtrl;
    public RoomCardView _RoomCardView;
    /// <summary>
    /// Holds the room ID between the follow request and its callback.
    /// </summary>
    private int RoomID;

    private void Start()
    {
        AddEvent();
    }

    private void AddEvent()
    {
        UIEventListener.Get(BackBtn).onClick = (go) =>
        {
            AppController.LoadLevel("MainScene");
        };

        UIEventListener.Get(ListBtn).onClick = ClickListBtn;
        UIEventListener.Get(FollowBtn).onClick = ClickFollowBtn;
    }

    void ClickListBtn(GameObject go)
    {
        AppController.Instance.WaitMoveInPanel(RoomListController.Instance.ListObject, new Vector3(650, 0, 0), Vector3.zero);
    }

    void ClickFollowBtn(GameObject go)
    {
        Debug.Log(_RoomCardView.Room.ID);
        RoomID = _RoomCardView.Room.ID;
        NetworkManager.Instance.SendFollowStage(RoomID, FollowCallBack, ErrorCallBack);
    }

    /// <summary>
    /// Flips Follow on the first card whose room ID matches; it does not read any state back from
    /// the server.
    /// </summary>
    private void FollowCallBack()
    {
        foreach (RoomCardView temp in CardCtrl.CardList)
        {
            if (temp.Room.ID == RoomID)
            {
                temp.Room.Follow = !temp.Room.Follow;
                break;
            }
        }
    }

    /// <summary>
    /// Shows the numeric error code as a tip.
    /// </summary>
    void ErrorCallBack(short errorcode)
    { 
        AppController.Instance.ShowTips(errorcode.ToString());
    }
}
