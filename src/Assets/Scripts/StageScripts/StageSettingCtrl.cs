/*
 * Runs the room settings panel. The report button opens ReportPanel set to report the current
 * room. The member button shows members in pages: the first request asks for up to ten ids, and
 * Load More asks for all the rest. Each request's callback builds rows from StageMembersList,
 * which is expected to be filled by the time it runs. Rows continue downward from a shared y, and
 * the Load More block is moved under the last row.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageSettingCtrl : MonoBehaviour
{
    public GameObject ReportBtn;
    public SelectReport ReportPanel;
    public GameObject BackBtn;
    public GameObject StageMemberBtn;
    public GameObject StageMemberPanel;
    public GameObject NoPerson;
    public GameObject MemberParent;
    public GameObject MemberPrefab;
    public GameObject MemberBackBtn;
    public GameObject LoadMore;
    public GameObject LoadMoreBtn;
    public GameObject NoMore;

    /// <summary>
    /// Member ids of the current room; StageListController clears it when a room is entered.
    /// </summary>
    public static List<int> StageMembers = new List<int>();
    /// <summary>
    /// Player data for the members that can be drawn as rows.
    /// </summary>
    public static List<Player> StageMembersList = new List<Player>();
    /// <summary>
    /// Player data by id; SendChatController uses it for chat head images.
    /// </summary>
    public static Dictionary<int, Player> ChatHeadInfoDic = new Dictionary<int, Player>();

    /// <summary>
    /// Local y of the next member row; it resets to 425 and drops by 140 per row.
    /// </summary>
    private int y;
    /// <summary>
    /// Size of StageMembersList when Load More was sent, so AddStageMember draws only the new
    /// entries.
    /// </summary>
    private int shownCount;

    private void Start()
    {
        UIEventListener.Get(ReportBtn).onClick = ClickReportBtn;
        UIEventListener.Get(BackBtn).onClick = ClickBackBtn;
        UIEventListener.Get(StageMemberBtn).onClick = ClickStageMemberBtn;
        UIEventListener.Get(MemberBackBtn).onClick = ClickMemberBackBtn;
        UIEventListener.Get(LoadMoreBtn).onClick = ClickLoadMore;
    }

    private void ClickReportBtn(GameObject go)
    {
        AppController.Instance.WaitMoveInPanel(ReportPanel.gameObject, new Vector3(650, 0, -600), new Vector3(0, 0, -600 * transform.root.localScale.z));
        // ReportType 2 with the room ID marks the report as being about this room.
        ReportPanel.ReportType = 2;
        ReportPanel.ReportID = StageController.CurrentRoom.ID;
    }

    private void ClickBackBtn(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(gameObject, new Vector3(0, 0, -600), new Vector3(650 * transform.root.localScale.x, 0, -600 * transform.root.localScale.z));
    }

    /// <summary>
    /// With no ids, the empty panel is shown without a request. Otherwise the first ten ids, or all
    /// of them if fewer, are joined with commas: three ids give "4,7,9", and 25 ids send only the
    /// first ten. StageMemberType is set to 1 before the request.
    /// </summary>
    private void ClickStageMemberBtn(GameObject go)
    {
        string ids = string.Empty;
        int count = StageMembers.Count;
        if (count == 0)
        {
            SetStageMember();
            return;
        }

        if (count < 10)
        {
            foreach (int id in StageMembers)
            {
                ids += id.ToString() + ',';
            }
            ids = ids.TrimEnd(',');
        }
        else
        {
            for (int i = 0; i < 10; i++)
            {
                ids += StageMembers[i].ToString() + ',';
            }
            ids = ids.TrimEnd(',');
        }
        NetworkManager.Instance.StageMemberType = 1;
        NetworkManager.Instance.SendStageMember(ids, SetStageMember, ErrorBack);
    }

    /// <summary>
    /// Removes the old rows and slides the panel in. With no ids it shows NoPerson and hides Load
    /// More. Otherwise it draws every entry in StageMembersList, then places Load More below the
    /// last row.
    /// </summary>
    private void SetStageMember()
    {
        foreach (Transform child in MemberParent.transform)
        {
            if (child != MemberParent.transform)
            {
                Destroy(child.gameObject);
            }
        }

        y = 425;
        int count = StageMembers.Count;
        if (count == 0)
        {
            NoPerson.SetActive(true);
            AppController.Instance.WaitMoveInPanel(StageMemberPanel.gameObject, new Vector3(650, 0, -600), new Vector3(0, 0, -600 * transform.root.localScale.z));
            LoadMore.SetActive(false);
        }
        else
        {
            NoPerson.SetActive(false);
            AppController.Instance.WaitMoveInPanel(StageMemberPanel.gameObject, new Vector3(650, 0, -600), new Vector3(0, 0, -600 * transform.root.localScale.z));
            foreach (Player p in StageMembersList)
            {
                GameObject obj = NGUITools.AddChild(MemberParent, MemberPrefab);
                obj.transform.localPosition = new Vector3(0, y);
                y -= 140;
                StageMember temp = obj.GetComponent<StageMember>();
                temp.player = p;
                temp.Init();
            }
            LoadMore.transform.localPosition = new Vector3(0, y);
            LoadMoreBtn.SetActive(true);
            NoMore.SetActive(false);
            LoadMore.SetActive(true);
        }
    }

    /// <summary>
    /// If fewer players are loaded than ids exist, it requests all remaining ids in one call with
    /// type 2; for example, with 25 ids and 10 loaded it sends ids 10 to 24. Otherwise it hides the
    /// button and shows NoMore.
    /// </summary>
    void ClickLoadMore(GameObject go)
    {
        if (StageMembersList.Count < StageMembers.Count)
        {
            string ids = string.Empty;
            for (int i = StageMembersList.Count; i < StageMembers.Count; i++)
            {
                ids += StageMembers[i].ToString() + ',';
            }
            ids = ids.TrimEnd(',');
            shownCount = StageMembersList.Count;
            NetworkManager.Instance.StageMemberType = 2;
            NetworkManager.Instance.SendStageMember(ids, AddStageMember, ErrorBack);
        }
        else
        {
            LoadMoreBtn.SetActive(false);
            NoMore.SetActive(true);
        }
    }

    /// <summary>
    /// Appends rows from shownCount onward, continuing from the current y, then moves Load More
    /// under them.
    /// </summary>
    private void AddStageMember()
    {
        for (int i = shownCount; i < StageMembersList.Count; i++)
        {
            GameObject obj = NGUITools.AddChild(MemberParent, MemberPrefab);
            obj.transform.localPosition = new Vector3(0, y);
            y -= 140;
            StageMember temp = obj.GetComponent<StageMember>();
            temp.player = StageMembersList[i];
            temp.Init();
        }
        LoadMore.transform.localPosition = new Vector3(0, y);
        LoadMoreBtn.SetActive(true);
        NoMore.SetActive(false);
        LoadMore.SetActive(true);
    }

    private void ErrorBack(short errorcode)
    {
        AppController.Instance.ShowTips(errorcode.ToString());
    }

    private void ClickMemberBackBtn(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(StageMemberPanel.gameObject, new Vector3(0, 0, -600), new Vector3(650 * transform.root.localScale.x, 0, -650 * transform.root.localScale.z));
    }
}
