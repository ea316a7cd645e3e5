/*
 * Builds a horizontal strip of chat-room cards and lets the player swipe through them one card at
 * a time. RoomListController starts it: Go creates one card per room, the strip slides in from the
 * right, and only then does swiping turn on. Each card passes its touch and drag events to the
 * shared fields of its parent RoomMoveController. Each fixed step, that controller moves the strip
 * by the last drag offset and, on release, picks a snap target. The card that overlaps ColliderBox
 * becomes the stage card's current room.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One card in the strip; it keeps no movement state of its own and writes its input into the
/// fields of Parent.
/// </summary>
public class RoomCardView : MonoBehaviour
{
    //父节点
    public RoomMoveController Parent;
    //房间信息
    public ChatRoom Room;

    public Animator AnimCtrl;
    //进入
    public GameObject EnterButton;
    //名称
    public UILabel NameLabel;
    //人数
    public UILabel OnlineLabel;
    //背景
    public UITexture CardTex;
    public StageCardController StageCtrl;
    //初始化
    void Awake()
    {
        AnimCtrl = GetComponent<Animator>();
    }

    #region 碰撞检测回调
    //按下抬起
    void OnPress(bool bPress)
    {
        // Pressing records where the strip stood at press time; AutoMove later measures the swipe
        // distance from StartPos.
        Parent.bChildPress = bPress;
        if (bPress)
        {
            Parent.StartPos = Parent.transform.localPosition;
        }
        else
        {
            // Releasing only raises a flag; the next fixed step of the parent turns it into one
            // AutoMove call, which clears it again.
            Parent.bChildOver = true;
        }
    }
    //拖拽
    void OnDrag(Vector2 offset)
    {
        // Each drag event replaces the offset, so if several arrive before the next fixed step
        // only the last one moves the strip; NormalMoving zeroes it after use.
        Parent.MoveOffset = offset;
    }
    //让对应屏幕停在碰撞区
    void OnTriggerStay(Collider co)
    {
        // This runs on every physics step while the card overlaps the box, so the follow button
        // keeps matching the current value of Room.Follow.
        if (co.gameObject == Parent.ColliderBox)
        {
            StageCtrl._RoomCardView = this;
            //关注
            StageCtrl.FollowBtn.GetComponent<UISprite>().spriteName = Room.Follow ? "UIPublic_Button_008" : "UIPublic_Button_005";
            StageCtrl.FollowLabel.text = Room.Follow ? "取消关注" : "关注舞台";
            StageCtrl.FollowSprite.spriteName = Room.Follow ? "UIPublic_Icon_FocusOff" : "UIPublic_Icon_FocusOn";
        }
    }
    #endregion 碰撞检测回调
}

public class RoomListController : MonoBehaviour
{
    //移动窗口
    public RoomMoveController MoveController;
    private static RoomListController _Instance;
    //详细
    public StageCardController CardModel;
    public GameObject CardObject;
    //列表
    public StageListController ListModel;
    public GameObject ListObject;
    #region 属性
    //参考
    public static RoomListController Instance
    {
        get
        {
            return _Instance;
        }
    }
    #endregion 属性

    void Start()
    {
        // The instance must be set before Go runs, because Go reaches ListModel through Instance.
        _Instance = this;
        CardObject = CardModel.gameObject;
        ListObject = ListModel.gameObject;

        MoveController.Go();
        // The list object is hidden 0.01 s later, so it is still active when Go calls
        // ListModel.Init.
        Invoke("Close", 0.01f);
    }
    void Close()
    {
        ListObject.SetActive(false);
    }
}

/// <summary>
/// Works as a state machine driven by FixedUpdate: the entry slide runs while bInitMove is set,
/// then bReady turns on manual dragging, and bAutoMove is set while the strip snaps to a card.
/// </summary>
public class RoomMoveController : MonoBehaviour 
{
    //多个聊天室
    public List<RoomCardView> CardList = new List<RoomCardView>();
    public GameObject CardPrefab;

    #region 成员
    //是否可以开始移动
    bool bReady;
    //具体牌子状态
    int ActiveIndex;
 
    //最终定位
    Vector3 awakePosition;
    //初始化滚动
    bool bInitMove;
    //自动滚动
    bool bAutoMove;
    //具体的牌子滑动完毕
    public bool bChildPress;
    public bool bChildOver;
    /// <summary>
    /// 1 means a negative drag offset, 2 a positive one and 0 no offset; NormalMoving recomputes it
    /// on every step.
    /// </summary>
    public int bChildLeft = 0;
    public Vector2 MoveOffset;
    //stop状态
    bool isStopped;
    //按下初始位置
    public Vector3 StartPos;
    //自动移动位置
    Vector3 AutomovePos;
    //移动速度
    float movingSpeed = 12f;
    //进入开始的碰撞器
    public GameObject ColliderBox;
    //关注按钮
    public StageCardController StageCtrl;
    #endregion 成员
   
    //转躯壳
    public void Go()
    {
        // Cards are created over several frames by the coroutine, while the list Init runs right
        // away.
        StartCoroutine(InitCards());
        RoomListController.Instance.ListModel.Init();
    }

    //初始化聊天室列表
    IEnumerator InitCards()
    {
        bReady = false;
        ActiveIndex = 0;
        CardList.Clear();

        //记录最终位置
        awakePosition = transform.localPosition;
        //进场动画开始位置
        transform.localPosition = new Vector3(1000, 0);

        // Cards sit 560 units apart, so three rooms give x = 0, 560 and 1120, and the strip is
        // centred on the last card at x = -1120.
        int x = 0;
        foreach (ChatRoom room in DataManager.Instance.ChatRoomList)
        {
            GameObject card = NGUITools.AddChild(gameObject, CardPrefab);
            card.transform.localPosition = new Vector3(x, 0);
            x += 560;

            RoomCardView view = card.GetComponent<RoomCardView>();
            view.Room = room;
            view.Parent = this;
            view.NameLabel.text = room.Name;
            view.OnlineLabel.text = room.Online + "/" + room.MaxLimit;
            view.StageCtrl = StageCtrl;
            AppController.Instance.LoadTexture(view.CardTex, room.RoomCardBG,2,1);
            CardList.Add(view);

            UIEventListener.Get(view.EnterButton).onClick = EnterRoom;

            // Creates one card per 0.02 s. The strip stays parked at x = 1000 until every card
            // exists, because bInitMove is set only after the loop.
            yield return new WaitForSeconds(0.02f);
        }    
        bInitMove = true;
    }

    void EnterRoom(GameObject go)
    {
        // The click comes from the button, so the card is found by walking up its parents.
        RoomCardView view = go.GetComponentInParent<RoomCardView>();
        StageController.CurrentRoom = view.Room;
        //清空成员列表和头像列表
        StageSettingCtrl.StageMembers.Clear();
        StageSettingCtrl.ChatHeadInfoDic.Clear();

        ChatRoomManager.Instance.ConnectToServer(DataManager.player.GetPlayerID(), view.Room.ID, ConnectCallBack);

        if (Application.platform == RuntimePlatform.Android)
        {
			//数据统计
            try
            {
                OriginController.Instance.setGameObjectName(name, false);
                OriginController.Instance.jo.Call("MisCountAll", new object[] { AppController.CurrentChannel.ToString(), "IntoStage" });
                TalkingDataPlugin.TrackEventWithLabel("IntoStage", AppController.CurrentChannel.ToString());
            }
            catch (System.Exception)
            {
                throw;
            }
            
        }
    }
    //连接到服务器回调
    void ConnectCallBack(int CmdID)
    {
        // The scene loads whatever command id comes back.
        AppController.LoadLevel("RoomScene", false, false);
    }
    #region 碰撞检测(具体牌子停下逻辑)
    /// <summary>
    /// Every card loses its Stop flag, but only active cards get the moving flag.
    /// </summary>
    void SetLeftMoving()
    {
        isStopped = false;
        foreach (var item in CardList)
        {
            if (item.AnimCtrl.GetBool("Stop"))
            {
                item.AnimCtrl.SetBool("Stop", false);
            }
            if (item.gameObject.activeSelf)
            {
                item.AnimCtrl.SetBool("LeftMoving", true);
            }
        }
    }
    void SetRightMoving()
    {
        isStopped = false;
        foreach (var item in CardList)
        {
            if (item.AnimCtrl.GetBool("Stop"))
            {
                item.AnimCtrl.SetBool("Stop", false);
            }
            if (item.gameObject.activeSelf)
            {
                item.AnimCtrl.SetBool("RightMoving", true);
            }
        }
    }
    void SetStop()
    {
        // The guard stops the flags from being set again on every idle step, because NormalMoving
        // calls SetStop whenever there is no drag offset; either moving call re-arms it.
        if (isStopped)
            return;
        isStopped = true;
        foreach (var item in CardList)
        {
            if (item.AnimCtrl.GetBool("LeftMoving"))
            {
                item.AnimCtrl.SetBool("LeftMoving", false);
            }
            if (item.AnimCtrl.GetBool("RightMoving"))
            {
                item.AnimCtrl.SetBool("RightMoving", false);
            }
            if (item.gameObject.activeSelf)
            {
                item.AnimCtrl.SetBool("Stop", true);
            }
        }
    }
    #endregion
    #region 移动相关
    //固定着每秒50次的协同来移动
    void FixedUpdate()
    {
        //初始化进场
        if (bInitMove)
        {
            InitMoving();
        }
        // Dragging and snapping stay off until InitMoving has brought the strip to its final
        // position.
        if (!bReady) return;

        CheckChildMove();
    }
    //轮显轮询机制
    void CheckChildMove()
    {
        //被子卡触发是否需要自动滚动 
        if (bChildOver)
        {
            AutoMove();
        }
          
        // While snapping, drag offsets are not applied; StopMove drops any that built up in the
        // meantime.
        if (bAutoMove)
        {
            AutoMoving();
        }
        else
        {
            NormalMoving();
        }
    }

    //手动滑动
    void NormalMoving()
    {
        // A positive offset (finger moving right) sets the RightMoving animation, and a negative
        // one sets LeftMoving.
        if (MoveOffset.x > 0)
        {
            bChildLeft = 2;
        }
        else if (MoveOffset.x < 0)
        {
            bChildLeft = 1;
        }
        else
            bChildLeft = 0;

        if (bChildLeft == 1)
        {
            SetLeftMoving();
        }
        else if (bChildLeft == 2)
        {
            SetRightMoving();
        }
        else
        {
            SetStop();
        }
        transform.localPosition += new Vector3(MoveOffset.x, 0);
        MoveOffset = Vector2.zero;
        LastPos = transform.localPosition;
    }
    Vector3 LastPos = Vector3.zero;

    //松手决定自动滚动位置
    void AutoMove()
    {
        // Swipes shorter than 100 units go back to StartPos. Longer ones move the strip one card
        // (560) toward the swipe, clamped at both ends. Example: start 0, release at -460, three
        // cards: distance 460, -460 > -1120, so the target is -560.
        bAutoMove = true;
        //如果起始位置大于松手位置则左动
        if (transform.localPosition.x > StartPos.x)
        {
            //大于半格论
            if (Vector3.Distance(transform.localPosition, StartPos) >= 100)
            {
                // Past x = 0 there is no card further left, so the strip snaps back to 0.
                if (transform.localPosition.x > 0)
                {
                    SetLeftMoving();
                    AutomovePos = Vector3.zero;
                }
                else
                {
                    SetRightMoving();
                    AutomovePos = new Vector3(StartPos.x + 560, 0);
                }
            }
            else//没有大于滚回
            {
                AutomovePos = StartPos;
            }
        }
        else //如果起始位置小松手位置右动
        {
            //大于半格论
            if (Vector3.Distance(transform.localPosition, StartPos) >= 100)
            {
                // Dragged beyond the last card, for example at -1200 with three cards, it snaps to
                // -1120.
                if (transform.localPosition.x <= -(CardList.Count - 1) * 560)
                {
                    SetRightMoving();
                    AutomovePos = new Vector3(-(CardList.Count - 1) * 560, 0);
                }
                else
                {
                    SetLeftMoving();
                    AutomovePos = new Vector3(StartPos.x - 560, 0);
                }
            }
            else//没有大于滚回
            {
                AutomovePos = StartPos;
            }
        }
        bChildOver = false;
    }
    //自动滚动
    void AutoMoving()
    {
        // FixedUpdate runs at a fixed step, so with a step of 0.02 s each call covers 24% of the
        // remaining gap.
        transform.localPosition = Vector3.Lerp(transform.localPosition, AutomovePos, movingSpeed * Time.deltaTime);
        // The Lerp alone would never reach the target, so the strip snaps once it is within 24
        // units (movingSpeed * 2).
        if (Vector3.Distance(transform.localPosition, AutomovePos) <= movingSpeed * 2)
        {
            transform.localPosition = AutomovePos;
            StopMove();
        }
    }
    //停止自动滚动
    void StopMove()
    {
        SetStop();
        bChildOver = false;
        MoveOffset = Vector2.zero;
        bAutoMove = false;
    }

    //进场滚动
    void InitMoving()
    {
        SetLeftMoving();
        // Uses the same easing and 24-unit snap as AutoMoving, starting from x = 1000. Reaching
        // the goal sets bReady and turns on dragging.
        transform.localPosition = Vector3.Lerp(transform.localPosition, awakePosition, movingSpeed * Time.deltaTime);
        if (Vector3.Distance(transform.localPosition, awakePosition) <= movingSpeed * 2)
        {
            transform.localPosition = awakePosition;
            SetStop();
            bInitMove = false;
            bReady = true;
        }
    }
    #endregion 移动相关
}
