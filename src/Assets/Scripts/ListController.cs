/*
 * Shows the main card list, AppController.Instance.UserCardDataList, as rows 138 units apart that
 * start at PosY, with a load-more control below the last row. Init rebuilds from index 0 when
 * bDelete is true. Otherwise it appends only rows from NetworkManager.Instance.PrevCardCount on,
 * going on from the current PosY. Load more asks for 10 more players while the list has fewer than
 * 100 entries, and Init is called back with bDelete false. The card and back buttons return to
 * CardListController's panel.
 */
using UnityEngine;
using System;

public class ListController : MonoBehaviour {

    private TalvoToController _Ctrl;

    const int SpaceY = 138;

    public GameObject UserListPrefab;
    public GameObject UserListParent;
    public GameObject BackBtn;

    public GameObject CardBtn;

    public GameObject LoadMore;
    public GameObject LoadMoreBtn;
    public GameObject NoMore;

    public GameObject SearchBtn;

    /// <summary>
    /// True for a full rebuild; ClickLoadMoreBtn sets it false so the next Init appends.
    /// </summary>
    public bool bDelete;

    /// <summary>
    /// y of the next row; each row lowers it by SpaceY, and CardListController resets it to 350
    /// before a full rebuild.
    /// </summary>
    public float PosY = 350;
	
	void Start()
    {
        _Ctrl = Camera.main.GetComponent<TalvoToController>();
        AddEvent();
    }

    private void AddEvent()
    {
        UIEventListener.Get(BackBtn).onClick = ClickBackBtn;
        UIEventListener.Get(LoadMoreBtn).onClick = ClickLoadMoreBtn;
        UIEventListener.Get(CardBtn).onClick = ClickCardBtn;
        UIEventListener.Get(SearchBtn).onClick = ClickSearchBtn;
    }

    public void Init()
    {
        if(bDelete)
        {
            foreach (Transform Child in UserListParent.transform)
            {

                if (Child.gameObject != UserListParent.transform)
                    Destroy(Child.gameObject);
            };
        }
        int start = bDelete ? 0 : NetworkManager.Instance.PrevCardCount;
        for (int i = start; i < AppController.Instance.UserCardDataList.Count; i++)
        {
            GameObject TmpList = NGUITools.AddChild(UserListParent, UserListPrefab);
            TmpList.transform.localScale = Vector3.one;
            // Starting at 350, rows sit at 350, 212, 74 and so on.
            TmpList.transform.localPosition = new Vector3(0, PosY);
            PosY -= SpaceY;
            UserList item = TmpList.GetComponent<UserList>();
            item._Data = AppController.Instance.UserCardDataList[i];
            item.Init();

   
            // Clicking a row calls its LookCard.
            UIEventListener.Get(TmpList).onClick = item.LookCard;
 
        }
        // Puts load more where the next row would go.
        LoadMore.transform.localPosition = new Vector3(0, PosY);
        LoadMoreBtn.SetActive(true);
        NoMore.SetActive(false);
    }

    void ClickCardBtn(GameObject go)
    {
        _Ctrl.CardObject.SetActive(true);
        // Slides this panel out by 650 scaled by the root's x scale.
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.2f);
    }

    void ClickLoadMoreBtn(GameObject go)
    {
        // The list stops growing at 100 entries; after that the control shows the no-more state.
        if (AppController.Instance.UserCardDataList.Count < 100)
        {
            bDelete = false;
            NetworkManager.Instance.NewPlayer(Init, ErrorCallBack, 10, false);

        }
        else
        {
            LoadMoreBtn.SetActive(false);
            NoMore.SetActive(true);
        }

    }

    void ErrorCallBack(System.Int16 errorcode)
    {
        AppController.Instance.ShowTips(errorcode.ToString());
    }

    void ClickSearchBtn(GameObject go)
    {
        SearchController.bCard = false;
        AppController.Instance.WaitMoveInPanel(_Ctrl.SearchObject, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
    }

    void ClickBackBtn(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650* transform.root.localScale.y, 0, 0), 0.2f);
        // Rebuilds the card strip at the current TalvoToIndex in strip mode before showing it.
        _Ctrl.CardModel.Single = false;
        _Ctrl.CardModel.Init(AppController.Instance.UserCardDataList, AppController.Instance.TalvoToIndex);
        _Ctrl.CardObject.SetActive(true);
    }
}
