/*
 * Manages the main shopping cart panel: added items are kept in CartDictionary, saved to the
 * server, and shown as rows that slide in and out with the panel. AddCart queues items, and Update
 * builds at most one queued row per frame and keeps the cart count label current. The price total
 * is a running sum that each add or delete adjusts, which sets the label colours and whether
 * buying is allowed. A successful purchase moves every item into the bag and then deletes each row
 * through the same path as a manual delete. The quick-checkout screen reads the colours and the
 * view list from the single instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShoppingCartController : MonoBehaviour
{

    public MainShopController MainShop;

    private static ShoppingCartController _instance;

    private int TotalPrice;

    public UILabel MyGoldLabel;
    public UILabel TotalPriceLabel;
    public UILabel RestGoldLabel;

    public GameObject BuyButton;
    private UIButton BuyUIButton;
    private UILabel BuyUILabel;

    public GameObject CartParent;
    public GameObject CartItemPrefab;

    public GameObject BackButton;

    /// <summary>
    /// Next row slot: rows start at (-190, 320) and each one goes 170 lower, so the second sits at
    /// y 150.
    /// </summary>
    private float CurrentY = 320;

    private float CurrentX = -190;

    private Vector3 InPosition;
    private Vector3 OutPosition;

    public Color EnoughColor;
    public Color NotEnoughColor;

    public GameObject FXAddPrefab;

    public UILabel CartLabel;

    public Dictionary<int, CartItem> CartDictionary = new Dictionary<int, CartItem>();

    /// <summary>
    /// Items added but not yet given a row; drained one per frame by CheckCartItem.
    /// </summary>
    private List<CartItem> HangingCartItemList = new List<CartItem>();

    private List<CartItemView> CartItemList = new List<CartItemView>();

    public List<AvatarItemView> CartViewList = new List<AvatarItemView>();

    public UILabel BuyErrorTipLabel;

    /// <summary>
    /// False until Start has run Init and AddEvent; before that BuyUIButton is unset and
    /// CashierSettle cannot run.
    /// </summary>
    public bool isReady = false;

    #region public methods

    public static ShoppingCartController Instance
    {
        get
        {
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    #endregion

    #region 成语生命周期

    void Awake()
    {
        // A newer cart replaces an older one by destroying the older one's GameObject, so only one
        // instance stays.
        if (Instance != null && Instance != this)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;

        isReady = false;
    }

    void Start()
    {
        Init();

        AddEvent();

        isReady = true;
    }

    void Update()
    {
        CheckCartNum();
        CheckCartItem();
    }

    private void CheckCartNum()
    {
        int count = CartDictionary.Count;

        // Adds the count in parentheses only when the cart is not empty, for example "(3)" for
        // three items.
        CartLabel.text = "购物车" + ((count == 0) ? string.Empty : "(" + CartDictionary.Count + ")");
    }

    private void CheckCartItem()
    {
        // A queued ID missing from the config is logged and dropped so it does not block the rest
        // of the queue.
        if (HangingCartItemList.Count > 0)
        {
            CartItem c = HangingCartItemList[0];

            if (!ConfigManager.Instance.ItemInfoDictionary.ContainsKey(c.ID))
            {
                Debug.LogError("ItemID: " + c.ID + " not found!");
                HangingCartItemList.RemoveAt(0);
                return;
            }
            ItemInfo info = ConfigManager.Instance.ItemInfoDictionary[c.ID];

            GameObject go = NGUITools.AddChild(CartParent, CartItemPrefab);

            CartItemView CIView = go.GetComponent<CartItemView>();

            CIView.Item = c;

            CIView.TargetPos = new Vector3(CurrentX, CurrentY);

            CIView.Icon.atlas = ConfigManager.Instance.SwitchAtlas(info.Type);
            CIView.Icon.spriteName = info.ItemID;

            CIView.NameLabel.text = info.Name;

            CIView.PriceLabel.text = info.Price.ToString();

            UIEventListener.Get(CIView.DeleteButton).onClick = DeleteCartItem;

            CartItemList.Add(CIView);

            HangingCartItemList.RemoveAt(0);

               CurrentY -= 170;

        }
    }



    private void DeleteCartItem(GameObject go)
    {
        CartItemView c = go.GetComponentInParent<CartItemView>();
        float DeleteItemY = c.transform.localPosition.y;

        CartItemList.Remove(c);

        foreach (AvatarItemView view in CartViewList)
        {
            if (view.item.ID == c.Item.ID)
            {
                CartViewList.Remove(view);
                break;
            }
        }

        foreach (CartItemView cv in CartItemList)
        {
            // Rows at or below the deleted one move up 170, and CurrentY moves back up 170 so the
            // next new row fills the freed slot.
            if (cv.transform.localPosition.y <= DeleteItemY)
            {
                cv.TargetPos = new Vector3(cv.TargetPos.x, cv.TargetPos.y + 170f);
            }

        }
        CurrentY += 170;

        // The running total is additive, so the price is negated to subtract it; the item object
        // keeps the negative price afterwards.
        c.Item.Price *= -1;
        CashierSettle(c.Item);
        NetworkManager.Instance.SendSaveShoppingCart(c.Item.ID,-1,c.Item.Type);
        if (CartDictionary.ContainsKey(c.Item.ID))
        {
            CartDictionary.Remove(c.Item.ID);
        }

        Destroy(c.gameObject);



    }

    #endregion

    private void Init()
    {
        TotalPrice = 0;
        MyGoldLabel.text = DataManager.player.GetFCoin().ToString();
        // The starting world position is the open spot; the panel is then moved off to local (800,
        // 0, -500), and that spot is taken as the closed one for the 0.5 s tweens.
        InPosition = transform.position;
        transform.localPosition = new Vector3(800, 0, -500);
        GetComponent<UIPanel>().depth = 5;
        // The row parent is drawn one depth above the cart panel so the rows show on top of it.
        CartParent.GetComponent<UIPanel>().depth = 6;
        OutPosition = transform.position;
    }

    private void AddEvent()
    {
        BuyUIButton = BuyButton.GetComponent<UIButton>();
        BuyUILabel = BuyButton.GetComponentInChildren<UILabel>();
        UIEventListener.Get(BuyButton).onClick = TrySettle;
        UIEventListener.Get(BackButton).onClick = CloseCart;
    }

    /// <summary>
    /// An empty cart sends nothing; otherwise the button stays disabled until a callback answers.
    /// </summary>
    private void TrySettle(GameObject go)
    {
        if (CartDictionary.Count == 0)
        {
            return;
        }
        NetworkManager.Instance.SendShopping(CartDictionary, SettleCallBack, SettleErrorCallBack);
        BuyUIButton.isEnabled = false;
        BuyErrorTipLabel.gameObject.SetActive(false);
    }

    private void SettleCallBack()
    {
        // Copied first because DeleteCartItem removes entries from CartItemList while this loop
        // would still be going over it.
        List<CartItemView> DeleteList = new List<CartItemView>();

        foreach (CartItemView c in CartItemList)
        {
            DeleteList.Add(c);
        }

        BuyUIButton.isEnabled = true;

        for (int i = 0; i < DeleteList.Count; i++)
        {
            DataManager.player.AddBag(DeleteList[i].Item.ID, 1);
        }

        // Refreshes views while CartViewList still holds the bought items, before the deletes
        // below remove them.
        MainShop.AvatarShop.RefreshViews(CartViewList);


        for (int i = 0; i < DeleteList.Count; i++)
        {
            DeleteCartItem(DeleteList[i].DeleteButton);
        }


    }

    private void SettleErrorCallBack(short errorcode)
    {
        BuyErrorTipLabel.gameObject.SetActive(true);
        BuyErrorTipLabel.text = "*购买失败：" + ConfigManager.Instance.ErrorDictionary[errorcode];
        BuyUIButton.isEnabled = true;
    }

    public void OpenCart(GameObject go)
    {
        iTween.MoveTo(this.gameObject, InPosition, 0.5f);
    }

    void CloseCart(GameObject go)
    {
        iTween.MoveTo(this.gameObject, OutPosition, 0.5f);
    }

    /// <summary>
    /// The price is always overwritten from the config before the duplicate check, and a duplicate
    /// ID adds nothing further. Without a source sprite the item is still queued, but no view is
    /// tracked and no fly effect is shown.
    /// </summary>
    public void AddCart(CartItem item, UISprite From, Transform Parent, Transform Target)
    {
        if (!ConfigManager.Instance.ItemInfoDictionary.ContainsKey(item.ID))
        {
            Debug.LogError("Undefined item id = " + item.ID);
            return;
        }
        ItemInfo info = ConfigManager.Instance.ItemInfoDictionary[item.ID];
        item.Price = info.Price;
        if (CartDictionary.ContainsKey(item.ID))
        {
            return;
        }
        CartDictionary.Add(item.ID,item);

        NetworkManager.Instance.SendSaveShoppingCart(item.ID,item.Quantity,item.Type);


        CashierSettle(item);



        HangingCartItemList.Add(item);

        if (From == null)
        {
            return;
        }
        AvatarItemView AIV = From.GetComponentInParent<AvatarItemView>();

        if (!CartViewList.Contains(AIV))
        {
            CartViewList.Add(AIV);
        }


        // Creates the fly effect at the source sprite's position with the same atlas and sprite,
        // aimed at Target.
        GameObject newFX = Instantiate(FXAddPrefab) as GameObject;
        
        newFX.transform.parent = Parent;
        newFX.transform.position = From.transform.position;
        newFX.transform.localScale = Vector3.one;

        FXAddCartView fxView = newFX.GetComponent<FXAddCartView>();
        fxView.Target = Target;
        fxView.Sprite.atlas = From.atlas;
        fxView.Sprite.spriteName = From.spriteName;

    }

    private void CashierSettle(CartItem item)
    {
        int MyGold = DataManager.player.GetFCoin();
        MyGoldLabel.text = MyGold.ToString();

        TotalPrice += item.Price;
        TotalPriceLabel.text = TotalPrice.ToString();

        int RestGold = MyGold - TotalPrice;
        RestGoldLabel.text = RestGold.ToString();

        bool IsEnough = MyGold >= TotalPrice;

        Color CashColor = (IsEnough) ? EnoughColor : NotEnoughColor;
        TotalPriceLabel.color = CashColor;
        RestGoldLabel.color = CashColor;

        BuyUIButton.isEnabled = IsEnough;
    }
}
