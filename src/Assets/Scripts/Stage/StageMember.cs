/*
 * Init fills the head texture, nickname and gender icon from player, so player must be set before
 * Init is called. Clicking the object itself requests that player's card. On success it opens the
 * user list scene unless the first stored member card is blacklisted, and on failure it shows the
 * error code as a tip.
 */
using UnityEngine;

public class StageMember : MonoBehaviour {
    public GameObject HeadBtn;
    public UITexture HeadTex;
    public UILabel NameLabel;
    public UISprite SexSprite;

    public Player player;

	void Start () {
        UIEventListener.Get(gameObject).onClick = ClickHeadBtn;
	}
	
	void ClickHeadBtn(GameObject go) {
        NetworkManager.Instance.ListType = 5;
        NetworkManager.Instance.SendSetPlayerCardRequest(GoCard, errorCallBack, player.GetPlayerID().ToString(), 0);
    }

    void GoCard() {
        if (AppController.Instance.StageMembersCard[0]._FollowStatus == FollowStatus.Black) {
            AppController.Instance.ShowTips("不可以看黑名单成员的卡片哟~");
        }else {
            AppController.Instance.TalvoToShowCard = 5;
            AppController.LoadLevel("UserListScene");
        }
    }

    void errorCallBack(short ErrorCode) {
        AppController.Instance.ShowTips(ErrorCode.ToString());
    }

    public void Init() {
        AppController.Instance.LoadTexture(HeadTex, player.GetHeadID(), 0, player.GetGender());
        NameLabel.text = player.GetNickname();
        // Gender 1 selects the male icon, and any other value selects the female one.
        SexSprite.spriteName = player.GetGender() == 1 ? "UIPublic_Icon_Male" : "UIPublic_Icon_Female";
    }
}
