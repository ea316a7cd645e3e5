/*
 * A player card in the find-people strip. Init fills the labels and the head texture from
 * _Data.player and hooks the report button. That button sets the report panel's type and target,
 * slides the panel in, and slides the card controller out. Press and drag let the user swipe:
 * OnDrag moves the shared UserCardParent by each delta and sums DragX, and on release DragCard
 * decides whether to switch cards.
 */
using UnityEngine;

//找人界面的玩家卡片（预制体需要 BoxCollider）
public class UserCard : MonoBehaviour
{
    public UserCardData _Data;
    public CardListController _Controller;
    public SelectReport ReportPanel;

    public UITexture HeadTex;
    public UILabel NameLabel;
    public UISprite SexSprite;
    public UILabel AgeLabel;
    public UILabel ConstellationLabel;
    public UILabel LocationLabel;
    public UILabel FansCount;
    public GameObject ReportBtn;

    private float DragX;

    public void Init()
    {
        Player player = _Data.player;
        AppController.Instance.LoadTexture(HeadTex, player.GetHeadID(), 0, player.GetGender());
        NameLabel.text = player.GetNickname();
        // Gender 1 gets the male icon; any other value gets the female icon.
        SexSprite.spriteName = player.GetGender() == 1 ? "UIPublic_Icon_Male" : "UIPublic_Icon_Female";
        AgeLabel.text = player.GetAge() + " 岁";
        // The constellation value must be a key of ConstellationDic, or the lookup throws.
        ConstellationLabel.text = AppController.Instance.ConstellationDic[player.GetConstellation()];
        LocationLabel.text = player.GetLocation();
        FansCount.text = player.GetFansNum().ToString();
        UIEventListener.Get(ReportBtn).onClick = ClickReportBtn;
    }

    void ClickReportBtn(GameObject go)
    {
        ReportPanel.ReportType = 1;
        ReportPanel.ReportID = _Data.player.GetPlayerID();
        AppController.Instance.WaitMoveInPanel(ReportPanel.gameObject, new Vector3(650, 0, -600), new Vector3(0, 0, -600 * transform.root.localScale.z), 0.2f);
        AppController.Instance.WaitMoveOutPanel(_Controller.gameObject, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.2f);
    }

    //拖动卡片切换上一张/下一张（碰撞体只在随便看看时开启）
    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            DragX = 0;
            // DragCount keeps the index from before the swipe.
            _Controller.DragCount = AppController.Instance.TalvoToIndex;
        }
        else if (DragX != 0)
        {
            _Controller.MoveOffset = new Vector2(DragX, 0);
            _Controller.DragCard(Mathf.Abs(DragX));
            if (_Controller.bSet)
            {
                // After a switch, bLeft lowers TalvoToIndex by one; otherwise it rises by one.
                AppController.Instance.TalvoToIndex += _Controller.bLeft ? -1 : 1;
            }
            DragX = 0;
        }
    }

    void OnDrag(Vector2 delta)
    {
        DragX += delta.x;
        Transform parent = _Controller.UserCardParent.transform;
        // Only x changes; y and z stay as they are.
        parent.localPosition = new Vector3(parent.localPosition.x + delta.x, parent.localPosition.y, parent.localPosition.z);
    }
}
