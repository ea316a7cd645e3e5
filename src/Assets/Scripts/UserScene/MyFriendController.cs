/*
 * Fills a list panel with one row per entry: followed players, blocked players or the player's
 * stages. Which list supplies the data depends on the component found on PlayerPre. AddPlayer
 * clears the old rows and builds Count new ones, reading index i from the matching AppController
 * list. Clicking a followed player opens that player's card in UserListScene, and a stage's enter
 * button joins its chat room and then loads RoomScene.
 */
using UnityEngine;

public class MyFriendController : MonoBehaviour
{

    public GameObject BackBtn;
    public GameObject PlayerParent;
    public GameObject PlayerPre;

    string callBackStr;

    void Start()
    {
        AddEvent();
    }

    void AddEvent()
    {
        UIEventListener.Get(BackBtn).onClick = ClickBackBtn;
    }

    void ClickBackBtn(GameObject go)
    {
        // Moves this panel off and brings ContactController's message panel back in from the left.
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650 * transform.root.localScale.y, 0, 0), 0.2f);
        AppController.Instance.WaitMoveInPanel(ContactController._MessagePanel, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
    }

    /// <summary>
    /// Count must not exceed the length of whichever list the prefab reads, since each row indexes
    /// that list directly with i.
    /// </summary>
    public void AddPlayer(int Count)
    {
        //销毁之前可能存在的玩家
        foreach (Transform item in PlayerParent.transform )
        {
            if (item != PlayerParent.transform)
            {
                Destroy(item.gameObject);
            }
        }

        for (int i = 0; i < Count; i++)
        {
            GameObject player = NGUITools.AddChild(PlayerParent, PlayerPre);
            // Rows step down 145 from y 365, so row 2 sits at 365 - 290 = 75.
            player.transform.localPosition = new Vector3(0, 365 - 145 * i, 0);
            
            //判断添加的玩家是不是已关注
            PlayerInFans _fans = player.GetComponent<PlayerInFans>();
            // A row with PlayerInFans is filled from _FollowList[i] and is clickable as a whole to
            // open that player's card.
            if (_fans != null)
            {
                AppController.Instance.LoadTexture(_fans.HeadTex, AppController.Instance._FollowList[i].player.GetHeadID().ToString(), 0, AppController.Instance._FollowList[i].player.GetGender());
                _fans.NameLabel.text = AppController.Instance._FollowList[i].player.GetNickname();
                // Gender 1 selects the male icon, and any other value the female icon.
                _fans.SexSprite.spriteName = AppController.Instance._FollowList[i].player.GetGender() == 1 ? "UIPublic_Icon_Male" : "UIPublic_Icon_Female";
                _fans.AgeLabel.text = AppController.Instance._FollowList[i].player.GetAge().ToString() + " 岁";
                _fans.ConstellationLabel.text = AppController.Instance.ConstellationDic[AppController.Instance._FollowList[i].player.GetConstellation()];
                _fans.FansNumLabel.text = AppController.Instance._FollowList[i].player.GetFansNum().ToString();
                _fans._Data = AppController.Instance._FollowList[i];
                // The object name packs the player ID, the list kind and the row index, separated
                // by commas.
                _fans.name = AppController.Instance._FollowList[i].player.GetPlayerID() + ",Followed," + i;

                //绑定关注的界面的按键事件
                UIEventListener.Get(player).onClick = GoCard;
            }

            //判断是不是拉黑的
            PlayerInBlack _black = player.GetComponent<PlayerInBlack>();
            // Blocked rows are filled the same way from _BlackList[i], but no click handler is
            // bound to them.
            if (_black != null)
            {
                AppController.Instance.LoadTexture(_black.HeadTex, AppController.Instance._BlackList[i].player.GetHeadID().ToString(), 0, AppController.Instance._BlackList[i].player.GetGender());
                _black.NameLabel.text = AppController.Instance._BlackList[i].player.GetNickname();
                _black.SexSprite.spriteName = AppController.Instance._BlackList[i].player.GetGender() == 1 ? "UIPublic_Icon_Male" : "UIPublic_Icon_Female";
                _black.AgeLabel.text = AppController.Instance._BlackList[i].player.GetAge().ToString() + " 岁";
                _black.ConstellationLabel.text = AppController.Instance.ConstellationDic[AppController.Instance._BlackList[i].player.GetConstellation()];
                _black.FansNumLabel.text = AppController.Instance._BlackList[i].player.GetFansNum().ToString();
                _black._Data = AppController.Instance._BlackList[i];
                _black.name = AppController.Instance._BlackList[i].player.GetPlayerID() + ",Blacked," + i;
            }

            //在房间中的玩家
            PlayerInStage _stage = player.GetComponent<PlayerInStage>();
            if (_stage != null)
            {
                // Stage rows take the room from MyStages[i] and let PlayerInStage fill their own
                // fields; only their IntoBtn responds to clicks.
                _stage.Room = AppController.Instance.MyStages[i];
                _stage.Init();
                UIEventListener.Get(_stage.IntoBtn).onClick = IntoStage;
            }
        }
    }

    void IntoStage(GameObject go)
    {
        // The room is looked up through the clicked button's parent PlayerInStage and stored
        // statically, so the next scene can read it after ConnectCallBack loads it.
        StageController.CurrentRoom = go.GetComponentInParent<PlayerInStage>().Room;
        StageSettingCtrl.StageMembers.Clear();
        ChatRoomManager.Instance.ConnectToServer(DataManager.player.GetPlayerID(), StageController.CurrentRoom.ID, ConnectCallBack);
        // On Android the entry is also reported, with the current channel, through the native
        // object and TalkingData; any exception is rethrown unchanged.
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                OriginController.Instance.setGameObjectName(name, false);
                OriginController.Instance.jo.Call("MisCountAll", AppController.CurrentChannel.ToString(), "IntoStage");
                TalkingDataPlugin.TrackEventWithLabel("IntoStage", AppController.CurrentChannel.ToString());
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }

    //成功加入聊天室回调
    private void ConnectCallBack(int CmdID)
    {
        // The command ID is not checked; any callback loads the room scene.
        AppController.LoadLevel("RoomScene");
    }

    //关注玩家
    void GoCard(GameObject go)
    {
        // Passes the followed entry's Count as the index for UserListScene, with card mode 2 and
        // further searching turned off.
        AppController.Instance.FollowIndex = go.transform.GetComponentInParent<PlayerInFans>()._Data.Count ;
        AppController.Instance.TalvoToShowCard = 2;
        AppController.Instance.CanFindMorePeople = false;
        AppController.LoadLevel("UserListScene");
    }

    #region 网络回调

    //操作失败回调
    private void ErrorCallBack(short errorcode)
    {
        // Shows the raw numeric error code as the tip text.
        AppController.Instance.ShowTips(errorcode.ToString());
    }
    #endregion
}
