/*
 * Shows user cards from one of several lists held by AppController, either as a horizontal strip
 * of up to five cards or as a single card, and drives the follow, say-hi, back, list, search and
 * refresh buttons for the card in view. Start chooses the source list from
 * AppController.Instance.TalvoToShowCard and calls Init, which rebuilds the cards and sets the
 * title text. Most click handlers later branch on that title text to find the list and index
 * again. A drag is settled by DragCard, whose tween ends in MoveCard; MoveCard snaps the strip to
 * a 552-unit slot, may move one card to the far end, and refreshes the follow button. The refresh
 * button clears the main list, requests a random batch and rebuilds through TypeCallBack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardListController : MonoBehaviour {

    /// <summary>
    /// Taken from the main camera in Start; supplies ReportPanel, the list, search and card panels,
    /// and the list model.
    /// </summary>
    private TalvoToController _Ctrl;

    public GameObject UserCardPrefab;
    public GameObject UserCardParent;
    /// <summary>
    /// Cards made by the last Init, in left-to-right order; cleared and refilled on every Init.
    /// </summary>
    private List<GameObject> CardList = new List<GameObject>();

    /// <summary>
    /// Only the sign of x is read here, to choose the direction in DragCard.
    /// </summary>
    public Vector2 MoveOffset;

    /// <summary>
    /// Compared with 0 and with the main list's last index in DragCard, so a drag cannot move past
    /// either end.
    /// </summary>
    public int DragCount;

    public GameObject Center;

    /// <summary>
    /// Direction of the last drag, set by DragCard and read by MoveCard to decide which end a card
    /// moves to.
    /// </summary>
    public bool bLeft;

    public GameObject BackBtn;
    public GameObject ListBtn;
    public GameObject SearchBtn;

    public UILabel TitleLabel;

    private GameObject FollowBtn;
    public UISprite FollowSprite;
    public UILabel FollowLabel;

    private GameObject SayHiBtn;
    public UIButton _SayHiBtn;

    /// <summary>
    /// True when Init shows one card; that card's collider is then off and the change button is
    /// hidden.
    /// </summary>
    public bool Single;

    /// <summary>
    /// Data at WhichOne in the last Init; MoveCard does not update it.
    /// </summary>
    public UserCardData CurData;

    public GameObject ChangeBtn;
    public Transform ChangeSprite;
    public UILabel ChangeLabel;
    /// <summary>
    /// True from a refresh click until Back runs; FixedUpdate spins ChangeSprite while it is set.
    /// </summary>
    private bool bChange;

    /// <summary>
    /// Chooses StageMembersCard over StagePlayerCard for the card-view title in follow and say-hi;
    /// set only in Start cases 4 and 5.
    /// </summary>
    private bool bSatgeMember;

    /// <summary>
    /// Whether the last drag passed the threshold and moved a slot; MoveCard moves a card only when
    /// it is true.
    /// </summary>
    public bool bSet;

    void Start()
    {
        // Needs a TalvoToController on the main camera before this Start runs.
        _Ctrl = Camera.main.GetComponent<TalvoToController>();
        SayHiBtn = _SayHiBtn.gameObject;
        // The follow button is the parent object of FollowLabel, not a separately assigned field.
        FollowBtn = FollowLabel.transform.parent.gameObject;
        // Any value not listed, including 3, skips Init and leaves the cards already under
        // UserCardParent.
        switch(AppController.Instance.TalvoToShowCard)
        {
            case 0:
                Single = false;
                Init(AppController.Instance.UserCardDataList, 0);
                break;
            case 1:
                Single = true;
                Init(AppController.Instance.SearchResultList, AppController.Instance.SearchIndex);
                break;
            case 2:
                Single = true;
                Init(AppController.Instance._FollowList, AppController.Instance.FollowIndex);
                break;
            case 4:
                Single = true;
                Init(AppController.Instance.StagePlayerCard, 0);
                bSatgeMember = false;
                break;
            case 5:
                Single = true;
                Init(AppController.Instance.StageMembersCard, 0);
                bSatgeMember = true;
                break;
        }
        
        
        // Handlers are attached in every case, even when Init was skipped.
        AddEvent();
    }

    private void AddEvent()
    {
        UIEventListener.Get(FollowBtn).onClick = ClickFollowBtn;
        UIEventListener.Get(SayHiBtn).onClick = ClickSayHiBtn;
        UIEventListener.Get(BackBtn).onClick = ClickBackBtn;
        UIEventListener.Get(SearchBtn).onClick = ClickSearchBtn;
        UIEventListener.Get(ListBtn).onClick = ClickListBtn;
        UIEventListener.Get(ChangeBtn).onClick = ClickChangeBtn;
    }

    /// <summary>
    /// Rebuilds the cards for List centred on index WhichOne, which must be a valid index into
    /// List. The strip shows only when List is the main list and Single is false.
    /// </summary>
    public void Init(List<UserCardData> List, int WhichOne)
    {
        // A reference comparison, so a different list with the same contents counts as another
        // source.
        bool bShow = List == AppController.Instance.UserCardDataList;
        ListBtn.SetActive(bShow);
        SearchBtn.SetActive(bShow);
        ChangeBtn.SetActive(bShow && !Single);
        if(bShow)
        {
            TitleLabel.text = "随便看看";
            // Stores the index so MoveCard, ClickFollowBtn and ListController can find the card
            // shown.
            AppController.Instance.TalvoToIndex = WhichOne;
        }
        else if(List == AppController.Instance.SearchResultList)
        {
            TitleLabel.text = "搜索";
            AppController.Instance.SearchIndex = WhichOne;
        }
        else if(List == AppController.Instance._FollowList)
        {
            TitleLabel.text = "我的好友";
        }
        else
        {
            TitleLabel.text = "查看卡牌";
        }

        SetFollowBtn(List,WhichOne);

        if(List[WhichOne]._FollowStatus == FollowStatus.Black)
        {
            _SayHiBtn.isEnabled = false;
        }
        else
        {
            _SayHiBtn.isEnabled = true;
        }
        int Count = List.Count;

        CardList.Clear();

	   
        // Destroy takes effect at the end of the frame, so the loop over children stays valid
        // while it removes them.
        foreach (Transform Child in UserCardParent.transform)
        {
            if(Child.gameObject != UserCardParent)
                Destroy(Child.gameObject);
        }
        // Puts slot 0 at the origin again, so the card at WhichOne sits at x 0.
        UserCardParent.transform.localPosition = Vector3.zero;
        int center;
        // center is the strip slot of WhichOne. With Count 20: WhichOne 19 gives center 4 and
        // shows indexes 15 to 19; WhichOne 10 gives center 2 and shows 8 to 12.
        if (bShow && !Single)
        {
            if (WhichOne == 0 || WhichOne == 1)
                center = WhichOne;
            else if (WhichOne == Count - 1)
                center = 4;
            else if (WhichOne == Count - 2)
                center = 3;
            else
                center = 2;
        }
        else
            center = 0;
        // Keeps the first index non-negative on short lists. With Count 3 and WhichOne 2, center 4
        // becomes 2, and the three cards show indexes 0, 1 and 2.
        center = Math.Min(center, WhichOne);

        int amount = (bShow && !Single) ? (List.Count < 5 ? List.Count : 5) : 1;
        for (int i = 0; i < amount; i++)
        {
            GameObject TmpCard = (GameObject)Instantiate(UserCardPrefab);

            TmpCard.transform.parent = UserCardParent.transform;
            TmpCard.transform.localScale = Vector3.one;
            UserCard userCard = TmpCard.GetComponent<UserCard>();
            // Each slot is 552 units wide, so slot center lands at x 0.
            TmpCard.transform.localPosition = new Vector3((552) * (i - center), 0);
            // Colliders, which take the drag input, are on only in strip mode.
            TmpCard.GetComponent<BoxCollider>().enabled = (bShow && !Single);
            userCard._Data = List[WhichOne + i - center];
            userCard._Controller = this;
            userCard.ReportPanel = _Ctrl.ReportPanel;
            userCard.Init();

            CardList.Add(TmpCard);
        }
        CurData = List[WhichOne];    
    }

    /// <summary>
    /// Ends a drag of distance dis by tweening the strip either one slot on or back to its slot,
    /// then calls MoveCard. If the strip has followed the drag, a 130-unit right drag from 0 leaves
    /// x at 130 and a target of 130 + 552 - 130 = 552. A 60-unit drag stays under the threshold and
    /// goes back to 0.
    /// </summary>
    public void DragCard(float dis)
    {
        // A drag must pass 100 units to move a slot.
        bool bmove = dis > 100f;
        if(MoveOffset.x > 0)
        {
            if(DragCount == 0)
            {
                bmove = false;
            }
            bSet = bmove;
            bLeft = true;
            iTween.MoveTo(UserCardParent, iTween.Hash("x", bmove ? (UserCardParent.transform.localPosition.x + 552 - dis) : (UserCardParent.transform.localPosition.x - dis), "time", 0.2f, "islocal", true, "oncomplete", "MoveCard", "oncompletetarget", gameObject));
        }
        else if(MoveOffset.x < 0)
        {
            // The right-end limit uses the main list's last index, whatever list is shown.
            if(DragCount == AppController.Instance.UserCardDataList.Count - 1)
            {
                bmove = false;
            }
            bSet = bmove;
            bLeft = false;
            iTween.MoveTo(UserCardParent, iTween.Hash("x", bmove ? (UserCardParent.transform.localPosition.x - 552 + dis) : (UserCardParent.transform.localPosition.x + dis), "time", 0.2f, "islocal", true, "oncomplete", "MoveCard", "oncompletetarget", gameObject));
        }

        // Clears the clip offset so the clipped view lines up with the moved strip.
        UserCardParent.GetComponent<UIPanel>().clipOffset = Vector2.zero;
    }

    /// <summary>
    /// Called by name from the iTween oncomplete hash in DragCard, so renaming it breaks the tween
    /// callback.
    /// </summary>
    public void MoveCard()
    {
        if (UserCardParent.transform.localPosition.x % 552 != 0)
        {
            // Rounds to the nearest slot, so x 549.5 gives 549.5 / 552 ≈ 0.995, which rounds to 1
            // and sets x to 552.
            UserCardParent.transform.localPosition = new Vector3((System.Convert.ToInt32(UserCardParent.transform.localPosition.x / 552) * 552), 0, 0);
        }
        // At most one card moves per call: the first card passing the checks gets the data at
        // TalvoToIndex - 2, is re-initialised, and moves 2760 units (five slots) left before the
        // loop stops.
        if (bLeft)
        {
            foreach (GameObject Card in CardList)
            {
                UserCard userCard = Card.GetComponent<UserCard>();
                if (userCard._Data.Count > (AppController.Instance.TalvoToIndex + 2) && (AppController.Instance.TalvoToIndex - 2) >= 0)
                {
                    if (bSet)
                    {
                        userCard._Data = AppController.Instance.UserCardDataList[AppController.Instance.TalvoToIndex - 2];
                        userCard.Init();
                        Card.transform.localPosition = new Vector3(Card.transform.localPosition.x - 2760, 0);
                        break;
                    }
                }
            }
        }
        else
        {
            // The mirror case: the card takes the data at TalvoToIndex + 2 and moves five slots
            // (2760 units) right.
            foreach (GameObject Card in CardList)
            {
                UserCard userCard = Card.GetComponent<UserCard>();
                if (userCard._Data.Count < (AppController.Instance.TalvoToIndex - 2) && (AppController.Instance.TalvoToIndex + 2) <= (AppController.Instance.UserCardDataList.Count - 1))
                {
                    if(bSet)
                    {
                        userCard._Data = AppController.Instance.UserCardDataList[AppController.Instance.TalvoToIndex + 2];
                        userCard.Init();

                        Card.transform.localPosition = new Vector3(Card.transform.localPosition.x + 2760, 0);
                        break;
                    }
                }
            }
        }
        // Reads TalvoToIndex as is, since nothing in this method changes it.
        SetFollowBtn(AppController.Instance.UserCardDataList, AppController.Instance.TalvoToIndex);
    }

    private void SetFollowBtn(List<UserCardData> List, int Index)
    {
        // bFollow is true, so the button offers to follow, unless the user is Followed or
        // MutualFollow.
        bool bFollow = (List[Index]._FollowStatus == FollowStatus.Followed || List[Index]._FollowStatus == FollowStatus.MutualFollow)?false:true;
        FollowLabel.text = bFollow ? "关注用户" : "取消关注";
        FollowBtn.GetComponent<UISprite>().spriteName = bFollow ? "UIPublic_Button_004" : "UIPublic_Button_008";
        // The icon is turned by -45 degrees while the button offers to unfollow.
        FollowSprite.transform.localEulerAngles = bFollow ? Vector3.zero : new Vector3(0, 0, -45);
    }
    /// <summary>
    /// Finds the list and index from the title text and returns at once for an unknown title. It
    /// sends the follow request, then updates the status, fan count and button locally without
    /// waiting for a reply.
    /// </summary>
    public void ClickFollowBtn(GameObject go)
    {
        List<UserCardData> List = new List<UserCardData>();
        int Index = 0;
        if(TitleLabel.text == "随便看看")
        {
            List = AppController.Instance.UserCardDataList;
            Index = AppController.Instance.TalvoToIndex;
        }
        else if(TitleLabel.text == "搜索")
        {
            List = AppController.Instance.SearchResultList;
            Index = AppController.Instance.SearchIndex;
        }
        else if(TitleLabel.text == "我的好友")
        {
            List = AppController.Instance._FollowList;
            Index = AppController.Instance.FollowIndex;
        }
        else if (TitleLabel.text == "查看卡牌")
        {
            List = bSatgeMember ? AppController.Instance.StageMembersCard : AppController.Instance.StagePlayerCard;
            Index = 0;
        }
        else
        {
            return;
        }
        // The success callback is null; only ErrorCallBack reacts to the reply.
        NetworkManager.Instance.SendFollow(null, ErrorCallBack, List[Index].player.GetPlayerID(), 0);

        // Toggles the follow relation while keeping the other side's part: beFollowed becomes
        // MutualFollow and back, UnFollow becomes Followed and back. Fans go up or down by one to
        // match. Black or any other status only logs an error.
        switch (List[Index]._FollowStatus)
        {
            case FollowStatus.beFollowed:
                List[Index]._FollowStatus = FollowStatus.MutualFollow;
                List[Index].player.SetFansNum(1);
                break;
            case FollowStatus.Followed:
                List[Index]._FollowStatus = FollowStatus.UnFollow;
                List[Index].player.SetFansNum(-1);
                break;
            case FollowStatus.MutualFollow:
                List[Index]._FollowStatus = FollowStatus.beFollowed;
                List[Index].player.SetFansNum(-1);
                break;
            case FollowStatus.UnFollow:
                List[Index]._FollowStatus = FollowStatus.Followed;
                List[Index].player.SetFansNum(1);
                break;
            default:
                Debug.LogError("NoThisFollowStatusError");
                break;
        }

        bool bFollow = (List[Index]._FollowStatus == FollowStatus.Followed || List[Index]._FollowStatus == FollowStatus.MutualFollow)?false:true;
        // Refreshes the fan label on the first card whose data is the same object as the changed
        // entry.
        foreach (GameObject obj in CardList)
        {
            UserCard Card = obj.GetComponent<UserCard>();
            if (Card._Data == List[Index])
            {
                Card.FansCount.text = List[Index].player.GetFansNum().ToString();
                break;
            }
        }
        FollowLabel.text = bFollow ? "关注用户" : "取消关注";
        FollowBtn.GetComponent<UISprite>().spriteName = bFollow ? "UIPublic_Button_004" : "UIPublic_Button_008";
        FollowSprite.transform.localEulerAngles = bFollow ? Vector3.zero : new Vector3(0, 0, -45);


    }

    /// <summary>
    /// Shows the server's error code as a tip.
    /// </summary>
    void ErrorCallBack(System.Int16 errorcode)
    {
        AppController.Instance.ShowTips(errorcode.ToString());
    }

    /// <summary>
    /// Picks where to go from the title text. The card-view title clears stage data and reconnects
    /// to the chat room, and RoomScene loads only in ConnectCallBack. Otherwise a single-card view
    /// opens the list panel and the strip view returns to MainScene.
    /// </summary>
    void ClickBackBtn(GameObject go)
    {
        if (TitleLabel.text == "搜索")
        {
            AppController.Instance.WaitMoveInPanel(_Ctrl.SearchObject, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
            gameObject.SetActive(false);
        }
        else if (TitleLabel.text == "我的好友")//我的好友进来的
        {
            ContactController.HeadSexDic.Clear();
            AppController.LoadLevel("MessageScene", false, false);
        }
        else if(TitleLabel.text == "查看卡牌")
        {
            StageSettingCtrl.StageMembers.Clear();
            StageSettingCtrl.ChatHeadInfoDic.Clear();
            ChatRoomManager.Instance.ConnectToServer(DataManager.player.GetPlayerID(), StageController.CurrentRoom.ID, ConnectCallBack);
        }
        else if(Single)
        {
            ClickListBtn(go);
        }
        else
        {
            AppController.LoadLevel("MainScene", false, false);
        }
       
    }

    private void ConnectCallBack(int CmdID)
    {
        AppController.LoadLevel("RoomScene", false, false);
    }

    /// <summary>
    /// Slides the list panel in and resets it for a full rebuild from index 0 at y 350, with its
    /// scroll reset, then hides this panel.
    /// </summary>
    void ClickListBtn(GameObject go)
    {
        AppController.Instance.WaitMoveInPanel(_Ctrl.ListObject, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
        _Ctrl.ListModel.PosY = 350;
        _Ctrl.ListModel.bDelete = true;
        _Ctrl.ListModel.Init();
        _Ctrl.ListModel.UserListParent.GetComponentInParent<UIPanel>().clipOffset = Vector2.zero;
        _Ctrl.ListModel.UserListParent.transform.parent.localPosition = Vector3.zero;
        gameObject.SetActive(false);
    }

    void ClickSearchBtn(GameObject go)
    {
        // Marks the search as opened from the card view; ListController sets it to false instead.
        SearchController.bCard = true;
        AppController.Instance.WaitMoveInPanel(_Ctrl.SearchObject, new Vector3(650, 0, 0), Vector3.zero, 0.2f);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaves a code in ChatFromTalvoTo for the chat scene: 0, 1 and 3 for the main, search and
    /// friends titles, and 5 or 4 for the card view. An unknown title keeps the previous value.
    /// </summary>
    void ClickSayHiBtn(GameObject go)
    {
        switch(TitleLabel.text)
        {
            case "随便看看":
                AppController.Instance.ChatFromTalvoTo = 0;
                break;
            case "搜索":
                AppController.Instance.ChatFromTalvoTo = 1;
                break;
            case "我的好友":
                AppController.Instance.ChatFromTalvoTo = 3;
                break;
            case "查看卡牌":
                AppController.Instance.ChatFromTalvoTo = bSatgeMember ? 5 : 4;
                break;
        }
        AppController.LoadLevel("ChatScene",false,false);
    }

    /// <summary>
    /// Slides the button to x 335, starts the spin and the label loop, and calls ChangeCard after
    /// 0.4 s. Stopping the coroutine by name first keeps two label loops from running at once.
    /// </summary>
    void ClickChangeBtn(GameObject go)
    {
        bChange = true;
        iTween.MoveTo(ChangeBtn, iTween.Hash("x",335f,"time",0.3f,"islocal", true));
        Invoke("ChangeCard", 0.4f);
        StopCoroutine("RefreshLabel");
        StartCoroutine("RefreshLabel");
    }

    /// <summary>
    /// Cycles the label through four texts, one every 0.1 s, until it is stopped by name or the
    /// object is disabled.
    /// </summary>
    IEnumerator RefreshLabel()
    {
        while(true)
        {
            yield return new WaitForSeconds(0.1f);
            ChangeLabel.text = "刷新中";
            yield return new WaitForSeconds(0.1f);
            ChangeLabel.text = "刷新中·";
            yield return new WaitForSeconds(0.1f);
            ChangeLabel.text = "刷新中··";
            yield return new WaitForSeconds(0.1f);
            ChangeLabel.text = "刷新中···";
        }
    }

    /// <summary>
    /// Clears the main list before the request, so TypeCallBack rebuilds from the new batch only.
    /// </summary>
    void ChangeCard()
    {
        AppController.Instance.CurCardType = "Random";
        AppController.Instance.UserCardDataList.Clear();
        NetworkManager.Instance.SendType(AppController.Instance.CurCardType, TypeCallBack, null);
    }

    /// <summary>
    /// Rebuilds from index 0 of the new list, then lets the button return after 0.5 s.
    /// </summary>
    void TypeCallBack()
    {
        Init(AppController.Instance.UserCardDataList, 0);
        Invoke("Back", 0.5f);
    }

    /// <summary>
    /// Slides the button back to x 458 and stops the spin in FixedUpdate.
    /// </summary>
    private void Back()
    {
        iTween.MoveTo(ChangeBtn, iTween.Hash("x", 458f, "time", 0.5f, "islocal", true));
        bChange = false;
    }

    void FixedUpdate()
    {
        if(bChange)
        {
            // Turns 300 degrees per second of fixed time while a refresh runs.
            ChangeSprite.Rotate(0, 0, Time.deltaTime * 300);
        }
    }
}
