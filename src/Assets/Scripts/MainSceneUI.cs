/*
 * Handles the main scene's buttons, most of which load another scene, and the red-bag reward.
 * Clicking the red bag claims money when AppController.Instance.CanGetMoney is set, and otherwise
 * opens a can't-claim panel. The icon, effect and gold text follow that flag and the player's coin
 * count.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainSceneUI : MonoBehaviour {

    public Text Goldtex;
    public GameObject CanGetMoney;
    public Text GetMoneyText;
    public GameObject CantGetMoney;
    public Image RedBagIcon;
    public Sprite CloseRedBag;
    public Sprite OpenRedBag;
    public GameObject Effect;
    public GameObject Col;
    public GameObject NewMessage;
    public MainSceneController MainController;

	void Start () {
        // The closed sprite means money is still waiting to be claimed, and the effect plays only
        // in that case.
        RedBagIcon.sprite = AppController.Instance.CanGetMoney ? CloseRedBag : OpenRedBag;
        Effect.SetActive(AppController.Instance.CanGetMoney);
        Goldtex.text = DataManager.player.GetFCoin().ToString();
	}

    public void ClickMessage()
    {
        ContactController.HeadSexDic.Clear();
        AppController.LoadLevel("MessageScene");
    }

    public void ClickOption()
    {
        AppController.LoadLevel("SystemScene");
    }
    public void ClickFindButton()
    {
        // Both the counter and the card list are reset before the request, so the results of the
        // "Hot" query start from empty.
        NetworkManager.Instance.PrevCardCount = 0;
        AppController.Instance.UserCardDataList.Clear();
        NetworkManager.Instance.SendType("Hot", TypeCallBack, ErrorCallBack);
    }

    public void OnClickShopButton()
    {
        AppController.LoadLevel("MyCardScene",true);
    }
	public void OnClickStageButton()
    {
        AppController.LoadLevel("RoomListScene",true);
    }

    public void OnClickChatWallButton()
    {
        AppController.LoadLevel("WallScene",true);
    }

    public void ClickRed()
    {
        if (AppController.Instance.CanGetMoney)
        {
            NetworkManager.Instance.SendGetMoney(RedBagCallBack,ErrorCallBack);
        }
        else
        {
            // This avoids stacking the can't-claim panel over the claimed-money panel while it is
            // showing. CanClick stays off while either panel is up.
            if (!CanGetMoney.activeSelf)
            {
                MainController.CanClick = false;
                Col.SetActive(true);
                CantGetMoney.SetActive(true);
            }
        }
    }
    public void RedBagCallBack()
    {
        MainController.CanClick = false;
        Goldtex.text = DataManager.player.GetFCoin().ToString();
        // The amount is the coin count after the claim minus NetworkManager.Instance.LastFcon. For
        // example, 150 coins now and 100 before shows 50.
        GetMoneyText.text = "新年发红包了，给你" + (DataManager.player.GetFCoin() - NetworkManager.Instance.LastFcon) + "块钱，省着点花";
        Col.SetActive(true);
        CanGetMoney.SetActive(true);
        // Clearing the flag makes later clicks on the red bag take the can't-claim branch.
        AppController.Instance.CanGetMoney = false;
        RedBagIcon.sprite = OpenRedBag;
        Effect.SetActive(false);
    }
    public void ErrorCallBack(short errorcode)
    {
        Debug.Log(errorcode + ConfigManager.Instance.ErrorDictionary[errorcode]);
    }
    void TypeCallBack()
    {
        AppController.Instance.TalvoToShowCard = 0;
        AppController.LoadLevel("UserListScene", true);
    }
    void FixedUpdate()
    {
        // The marker is only switched on here, never off.
        if (ContactController.MessageList.Count!=0)
        {
            NewMessage.SetActive(true);
        }
    }
}
