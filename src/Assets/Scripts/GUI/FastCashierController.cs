/*
 * Runs the quick-checkout screen for the items the player is currently trying on. Go receives the
 * try-on dictionary and a return callback, then Init builds CartDic from that dictionary, lays out
 * one row per item and computes the totals. Deleting a row takes the item off the avatar, shifts
 * the rows below it up and recomputes the totals. Buying sends CartDic to the server and shows a
 * waiting state; on success, items go into the bag and the success panel appears, and on failure
 * the buy controls come back with an error. Leaving either just calls back, or first saves the
 * tried-on items as the avatar.
 */
using UnityEngine;
using System.Collections.Generic;

public class FastCashierController : MonoBehaviour {

    public GameObject WarningPanel;
    public GameObject SuccessPanel;


    public GameObject CartGrid;
    private Vector3 CartGridPosition;
    public GameObject CartListPanel;
    public GameObject FastCartItemPrefab;
    public GameObject CartListBackButton;
    private Vector3 CartListBackButtonPos;
    private float CartGridMoveSpeed = 20;

    public GameObject WarningDetailLabel;

    public UILabel HaveGoldLabel;
    public UILabel TotalPriceLabel;
    public UILabel RestGoldLabel;
    public UILabel BuyErrorTip;

    public GameObject BuyButton;
    private UIButton BuyUIButton;

    public GameObject WaitingPart;
    public GameObject BuyPart;
    public GameObject DontBuyButton;

    public GameObject SuccessDetailLabel;

    /// <summary>
    /// Holds the caller's dictionary after Go, not a copy, so entries removed in DeleteTryOn also
    /// disappear for the caller.
    /// </summary>
    private Dictionary<ItemType, AvatarItemView> TryOnDictionary = new Dictionary<ItemType, AvatarItemView>();




    public GameObject LeaveButton;
    public GameObject StayButton;

    /// <summary>
    /// Items to buy, keyed by item ID and rebuilt from TryOnDictionary in Init; this is what
    /// TrySettle sends to the server.
    /// </summary>
    private Dictionary<int, CartItem> CartDic = new Dictionary<int, CartItem>();
    private List<CartItemView> CartItemList = new List<CartItemView>();
    private List<AvatarItemView> CartViewList = new List<AvatarItemView>();

    private Color EnoughColor;
    private Color NotEnoughColor;

    #region interface

    private System.Action m_BackCallBack;

    #endregion

    /// <summary>
    /// Records where the back button was placed so it can be put back when the list is short.
    /// </summary>
    void Awake()
    {
        CartListBackButtonPos = CartListBackButton.transform.localPosition;
        
    }

    /// <summary>
    /// Stores the callback and dictionary before Init, because Init reads TryOnDictionary; AddEvent
    /// then wires the buttons.
    /// </summary>
    public void Go(System.Action CallBack,Dictionary<ItemType,AvatarItemView> TryOnDic)
    {
        TryOnDictionary = TryOnDic;

        m_BackCallBack = CallBack;

        Init();

        AddEvent();
    }

    private void Init()
    {
        EnoughColor = ShoppingCartController.Instance.EnoughColor;
        NotEnoughColor = ShoppingCartController.Instance.NotEnoughColor;

        BuyUIButton = BuyButton.GetComponent<UIButton>();
        
        CartViewList.Clear();

        // After this the field refers to the shopping cart's own list, so removals in DeleteTryOn
        // change that shared list.
        CartViewList = ShoppingCartController.Instance.CartViewList;


        CartDic.Clear();
        // Each try-on entry becomes a single-quantity cart item; Add throws if two entries share
        // an item ID.
        foreach (AvatarItemView item in TryOnDictionary.Values)
        {
            CartItem c = new CartItem();
            c.ID = item.item.ID;
            c.Quantity = 1;
            c.Price = item.item.Price;
            c.Type = MainShopController.Type;
            CartDic.Add(c.ID, c);
        }
        


        CreateItem();

        CashierSettle();
    }

    /// <summary>
    /// Rows are stacked downward 170 apart: three items sit at y 0, -170 and -340, leaving CurrentY
    /// at -510.
    /// </summary>
    private void CreateItem()
    {
        foreach (CartItemView c in CartItemList)
        {
            Destroy(c.gameObject);
        }
        CartItemList.Clear();

        float CurrentY = 0;

        foreach (CartItem item in CartDic.Values)
        {
            GameObject go = NGUITools.AddChild(CartListPanel, FastCartItemPrefab);
            go.transform.localPosition = new Vector3(0, CurrentY);
            CartItemView cartItemView = go.GetComponent<CartItemView>();

            // Rows stay still until a deletion sets a new target and turns movement on.
            cartItemView.canMove = false;
            cartItemView.TargetPos = go.transform.localPosition;

            cartItemView.Item = item;
            ItemInfo info = ConfigManager.Instance.ItemInfoDictionary[item.ID];

            cartItemView.NameLabel.text = info.Name;
            cartItemView.Icon.atlas = ConfigManager.Instance.SwitchAtlas(info.Type);
            cartItemView.Icon.spriteName = info.ItemID;
            cartItemView.PriceLabel.text = info.Price.ToString();

            UIEventListener.Get(cartItemView.DeleteButton).onClick = DeleteTryOn;

            CartItemList.Add(cartItemView);

            CurrentY -= 170;
        }



        // With more than two rows the back button follows the list, at (110, -510) for three;
        // otherwise it goes back to its recorded place.
        if (CartDic.Count > 2)
        {
            CartListBackButton.transform.localPosition = new Vector3(110f, CurrentY);
        }
        else
        {
            CartListBackButton.transform.localPosition = CartListBackButtonPos;
        }

    }

    /// <summary>
    /// Removes one try-on row: takes clothing off the avatar, drops the item from the shared view
    /// list and the dictionaries, and animates later rows up.
    /// </summary>
    private void DeleteTryOn(GameObject go)
    {
        CartItemView c = go.GetComponentInParent<CartItemView>();
        ItemInfo info = ConfigManager.Instance.ItemInfoDictionary[c.Item.ID];
        float DeleteItemY = c.transform.localPosition.y;

        CartItemList.Remove(c);

        foreach (AvatarItemView view in CartViewList)
        {
            if (view.item.ID == c.Item.ID)
            {
                if (view.isClothing)
                {
                    ShoppingCartController.Instance.MainShop.AvatarShop.TakeOff(view.gameObject);
                }

                CartViewList.Remove(view);

                break;
            }
        }

        foreach (CartItemView cv in CartItemList)
        {
            // Rows at or below the deleted one move up one slot of 170 to close the gap.
            if (cv.transform.localPosition.y <= DeleteItemY)
            {
                cv.TargetPos = new Vector3(cv.TargetPos.x, cv.TargetPos.y + 170f);
                cv.canMove = true;
            }

        }

        if (TryOnDictionary.ContainsKey(info.Type))
        {
            // Only removes the type's entry if it still holds this exact item, since the same type
            // could now hold another.
            if (TryOnDictionary[info.Type].item.ID == c.Item.ID)
            {
                TryOnDictionary.Remove(info.Type);
            }
        }


        // Totals come from TryOnDictionary, already updated above, so the ordering relative to the
        // CartDic removal does not change the result.
        CashierSettle();

        if (CartDic.ContainsKey(c.Item.ID))
        {
            CartDic.Remove(c.Item.ID);
        }

        Destroy(c.gameObject);


        if (CartDic.Count > 2)
        {
            // Uses the remaining count, so three rows left put the button at y -510, just below
            // the last row.
            CartListBackButton.transform.localPosition = new Vector3(110f, -170f * CartDic.Count);
        }
        else
        {
            CartListBackButton.transform.localPosition = CartListBackButtonPos;
        }
    }

    /// <summary>
    /// Recomputed from scratch on each call: with 1000 gold and items of 300 and 500, rest is 200
    /// and buying is allowed; adding a 400 item makes rest -200, colours both labels as not enough
    /// and disables the button.
    /// </summary>
    private void CashierSettle()
    {
        int TotalPrice = 0;
        int MyGold = DataManager.player.GetFCoin();
        foreach (AvatarItemView view in TryOnDictionary.Values)
        {
            TotalPrice += view.item.Price;
        }

        HaveGoldLabel.text = MyGold.ToString();

        int RestGold = MyGold - TotalPrice;
        RestGoldLabel.text = RestGold.ToString();

        TotalPriceLabel.text = TotalPrice.ToString();

        Color CashColor = (RestGold >= 0) ? EnoughColor : NotEnoughColor;
        TotalPriceLabel.color = CashColor;
        RestGoldLabel.color = CashColor;

        BuyUIButton.isEnabled = (RestGold >= 0);

    }

    private void AddEvent()
    {
        UIEventListener.Get(BuyButton).onClick = TrySettle;
        UIEventListener.Get(DontBuyButton).onClick = LeaveScene;

        UIEventListener.Get(LeaveButton).onClick = SaveAndLeaveScene;

        UIEventListener.Get(CartListBackButton).onClick = CloseCartList;

        UIEventListener.Get(WarningDetailLabel).onClick = OpenCartList;
        UIEventListener.Get(SuccessDetailLabel).onClick = OpenCartList;
    }

    private void CloseCartList(GameObject go)
    {
        CartGrid.SetActive(false);
    }

    private void OpenCartList(GameObject go)
    {
        CartGrid.SetActive(true);
    }

    private float shoppingTime;
    /// <summary>
    /// Locks the buy controls and shows the waiting part until one of the two callbacks answers.
    /// </summary>
    private void TrySettle(GameObject go)
    {
        BuyUIButton.isEnabled = false;
        WaitingPart.SetActive(true);
        BuyPart.SetActive(false);
        DontBuyButton.SetActive(false);
        BuyErrorTip.gameObject.SetActive(false);
        NetworkManager.Instance.SendShopping(CartDic, BuyCallBack, ErrorCallBack);
        shoppingTime = Time.time;
    }

    /// <summary>
    /// For each bought item, any matching entry (same ID and type) in the player's saved cart is
    /// cleared by saving its negative quantity, and one copy is added to the bag.
    /// </summary>
    private void BuyCallBack()
    {
        List<CartItem> PlayerCartList = DataManager.player.GetCartList();

        foreach (CartItem c in CartDic.Values)
        {
            foreach (CartItem cm in PlayerCartList)
            {
                if (cm.ID == c.ID && cm.Type == c.Type)
                {
                    NetworkManager.Instance.SendSaveShoppingCart(c.ID, -c.Quantity, c.Type);
                    break;
                }
            }
            DataManager.player.AddBag(c.ID, 1);
        }

        float delayTime = 0;

        // A response within half a second of the request still waits 0.5 s before showing success,
        // so the waiting state does not just flash.
        if ((Time.time - shoppingTime) < 0.5f)
        {
            delayTime = 0.5f;
        }

        Invoke("DealBuySuccess", delayTime);
    }

    private void DealBuySuccess()
    {
        SuccessPanel.SetActive(true);
        WarningPanel.SetActive(false);
    }



    /// <summary>
    /// Puts the buy controls back and shows the error text looked up for the server's code.
    /// </summary>
    private void ErrorCallBack(short errorcode)
    {
        BuyUIButton.isEnabled = true;
        WaitingPart.SetActive(false);
        BuyPart.SetActive(true);
        DontBuyButton.SetActive(true);
        BuyErrorTip.gameObject.SetActive(true);

        BuyErrorTip.text = "*购买失败： " + ConfigManager.Instance.ErrorDictionary[errorcode];
    }





    private void LeaveScene(GameObject go)
    {
        if (m_BackCallBack != null)
            m_BackCallBack();
    }

    /// <summary>
    /// Applies each tried-on item as the avatar part for its type, saves the avatar, then returns.
    /// </summary>
    private void SaveAndLeaveScene(GameObject go)
    {
        foreach (AvatarItemView view in TryOnDictionary.Values)
        {
            if (view != null)
            {
                DataManager.player.SetAvatar(view.item.Type.ToString(), view.item.ID);
            }
        }
        NetworkManager.Instance.SendSaveAvatar();

        if (m_BackCallBack != null)
            m_BackCallBack();
    }
}
