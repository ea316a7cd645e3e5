/*
 * One row of the find-people list. Init fills the head, name, gender icon, age and fans count from
 * _Data.player. LookCard slides the list out and opens the card strip on UserCardDataList at this
 * row's _Data.Count.
 */
using UnityEngine;

//找人界面列表的一行
public class UserList : MonoBehaviour
{
    public UserCardData _Data;

    public UITexture HeadTex;
    public UILabel NameLabel;
    public UISprite SexSprite;
    public UILabel AgeLabel;
    public UILabel FansCount;

    public void Init()
    {
        Player player = _Data.player;
        AppController.Instance.LoadTexture(HeadTex, player.GetHeadID(), 0, player.GetGender());
        NameLabel.text = player.GetNickname();
        // Gender 1 gets the male icon; any other value gets the female icon.
        SexSprite.spriteName = player.GetGender() == 1 ? "UIPublic_Icon_Male" : "UIPublic_Icon_Female";
        AgeLabel.text = player.GetAge() + " 岁";
        FansCount.text = player.GetFansNum().ToString();
    }

    //打开这一行的卡片
    public void LookCard(GameObject go)
    {
        TalvoToController ctrl = TalvoToController.Instance;
        AppController.Instance.WaitMoveOutPanel(ctrl.ListObject, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.2f);
        ctrl.CardModel.Single = false;
        ctrl.CardModel.Init(AppController.Instance.UserCardDataList, _Data.Count);
        ctrl.CardObject.SetActive(true);
    }
}
