/*
 * Runs the find-people search panel. Each edit of SearchInput sends a fuzzy search (mode 0), and
 * the names it returns in SearchNameList become clickable rows. Clicking a row or Confirm sends an
 * exact search (mode 1); its SearchResultList opens the card view in single mode and slides this
 * panel out. Back reopens the card view when needed and also slides out. Errors from either
 * request show the code as a tip.
 */
using UnityEngine;

//找人界面的搜索面板
public class SearchController : MonoBehaviour
{
    //true: 从卡片界面打开（卡片界面已隐藏）
    public static bool bCard;

    public UIInput SearchInput;
    public GameObject ConfirmBtn;       //精确搜索
    public GameObject SearchBackBtn;
    public GameObject NameParent;       //联想名字列表
    public GameObject NamePrefab;       //UILabel + 碰撞体

    /// <summary>
    /// Rows are spaced 80 units apart: row 0 at y 0, row 1 at -80, row 2 at -160.
    /// </summary>
    const int SpaceY = 80;

    void Start()
    {
        EventDelegate.Add(SearchInput.onChange, OnInputChange);
        UIEventListener.Get(ConfirmBtn).onClick = ClickConfirmBtn;
        UIEventListener.Get(SearchBackBtn).onClick = ClickBackBtn;
    }

    //模糊搜索
    void OnInputChange()
    {
        // Emptied input removes the rows and sends no request.
        if (SearchInput.value == string.Empty)
        {
            ClearNames();
            return;
        }
        NetworkManager.Instance.SendSearchRequest(SearchInput.value, 0, ShowNames, ErrorCallBack);
    }

    void ClearNames()
    {
        foreach (Transform child in NameParent.transform)
        {
            Destroy(child.gameObject);
        }
    }

    void ShowNames()
    {
        ClearNames();
        int PosY = 0;
        foreach (string n in AppController.Instance.SearchNameList)
        {
            GameObject row = NGUITools.AddChild(NameParent, NamePrefab);
            // The row is named after the suggestion so ClickName can read it back from go.name.
            row.name = n;
            row.GetComponent<UILabel>().text = n;
            row.transform.localPosition = new Vector3(0, PosY, 0);
            PosY -= SpaceY;
            UIEventListener.Get(row).onClick = ClickName;
        }
    }

    void ClickName(GameObject go)
    {
        Search(go.name);
    }

    void ClickConfirmBtn(GameObject go)
    {
        if (SearchInput.value != string.Empty)
        {
            Search(SearchInput.value);
        }
    }

    //精确搜索
    void Search(string name)
    {
        NetworkManager.Instance.SendSearchRequest(name, 1, ShowResult, ErrorCallBack);
    }

    void ShowResult()
    {
        if (AppController.Instance.SearchResultList.Count == 0)
        {
            AppController.Instance.ShowTips("没有找到该用户");
            return;
        }
        TalvoToController ctrl = TalvoToController.Instance;
        AppController.Instance.TalvoToShowCard = 1;
        ctrl.CardModel.Single = true;
        ctrl.CardModel.Init(AppController.Instance.SearchResultList, 0);
        ctrl.CardObject.SetActive(true);
        // Slides the panel right by 650 times the root's x scale over 0.2 s.
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.2f);
    }

    void ClickBackBtn(GameObject go)
    {
        TalvoToController ctrl = TalvoToController.Instance;
        AppController.Instance.TalvoToShowCard = 0;
        //列表界面不在时回到卡片界面（随便看看）
        if (bCard || !ctrl.ListObject.activeSelf)
        {
            // Skips rebuilding the cards from UserCardDataList at TalvoToIndex when the title is
            // already the browse title 随便看看.
            if (ctrl.CardModel.TitleLabel.text != "随便看看")
            {
                ctrl.CardModel.Single = false;
                ctrl.CardModel.Init(AppController.Instance.UserCardDataList, AppController.Instance.TalvoToIndex);
            }
            ctrl.CardObject.SetActive(true);
        }
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.2f);
    }

    void ErrorCallBack(short errorcode)
    {
        AppController.Instance.ShowTips(errorcode.ToString());
    }
}
