// ShopScene: MainShopController with the player's model, AvatarShopController (category buttons, shelves named by item type),
// the fast cashier, the photo's ConfirmTip and ShoppingCartController's cart; ShareSDK and ShareController on the camera.
using UnityEngine;

/// <summary>
/// Create builds the shop under a new UI Root and fills the controllers' fields in three ways:
/// directly, by reflection in Set, or by name through Build.Fields.
/// </summary>
public static class ShopScene
{
    // Category button names (the code switches on them) and their shelves, in the order of AvatarShopController's fields.
    static readonly string[] Codes = { "0", "1", "2", "3_M", "3_F", "4", "5", "6", "7", "8" };
    /// <summary>
    /// Index-matched with Codes and Texts; each type name is joined with Button, Active, Panel and
    /// Reset to form the four AvatarShopController field names that Set writes.
    /// </summary>
    static readonly string[] Types = { "Face", "Action", "Hair", "Mustache", "Dress", "Hat", "Glasses", "Clothes", "Pants", "Suit" };
    /// <summary>
    /// Button captions, one per entry of Codes.
    /// </summary>
    static readonly string[] Texts = { "脸型", "动作", "发型", "胡子", "裙子", "帽子", "眼镜", "上衣", "裤子", "套装" };

    public static void Create()
    {
        GameObject root = Build.Obj("UI Root");
        MyCardScene.ShareCamera(root);

        MainShopController ms = Build.Obj("MainShop", root).AddComponent<MainShopController>();
        GameObject top = Build.Panel("TopPanel", ms.gameObject);
        ms.BackButton = Build.Button("BackButton", top, "返回", -250, 500);
        ms.CartButton = Build.Button("CartButton", top, "购物车", 250, 500);
        ms.ModelParent = Build.Obj("ModelParent", ms.gameObject, 0, 250);

        // The one AvatarShopController is stored in ms.AvatarShop and kept as shop, and it shares
        // the main shop's TopPanel.
        AvatarShopController shop = ms.AvatarShop = Build.Obj("AvatarShop", root).AddComponent<AvatarShopController>();
        shop.TopPanel = top;
        // For index i, the button and its Active highlight sit at x = -270 + 60*i, y = -100: i = 0
        // gives -270 and i = 9 gives 270, so the ten buttons span 540 units at 60-unit steps.
        for (int i = 0; i < Codes.Length; i++)
        {
            Set(shop, Types[i] + "Button", Build.Button(Codes[i], shop.gameObject, Texts[i], -270 + 60 * i, -100));
            // The highlight and the shelf are built inactive; each shelf gets its own Reset button
            // inside it at (270, 220).
            GameObject active = Build.Obj(Types[i] + "Active", shop.gameObject, -270 + 60 * i, -100, false);
            active.AddComponent<UISprite>().spriteName = Types[i] + "Active";
            Set(shop, Types[i] + "Active", active);
            GameObject panel = Build.Obj(Types[i], shop.gameObject, 0, -300, false);
            Set(shop, Types[i] + "Panel", panel);
            Set(shop, Types[i] + "Reset", Build.Button(Types[i] + "Reset", panel, "重置", 270, 220));
        }
        shop.AllResetButton = Build.Button("AllResetButton", shop.gameObject, "全部还原", -250, 400);
        shop.DownloadBtn = Build.Button("DownloadBtn", shop.gameObject, "拍照", 250, 400);
        // Build.Fields creates these four by field name; the next two lines read ScreenshotTex and
        // FlashSprite, so they must come after this call. Together they hide the screenshot and
        // make the flash fully transparent.
        Build.Fields(shop, shop.gameObject, "MovingActive", "LoadingSprite", "ScreenshotTex", "FlashSprite");
        shop.ScreenshotTex.gameObject.SetActive(false);
        shop.FlashSprite.alpha = 0f;
        shop.ItemPrefab = ItemPrefab();

        // The photo's confirm box: the shot and the share and cancel buttons.
        ConfirmTip tip = shop.ConfirmTips = Build.Obj("ConfirmTips", root, 0, 0, false).AddComponent<ConfirmTip>();
        Build.Fields(tip, tip.gameObject, "ConfirmTex", "EnterButton", "CancelBtn");

        // The fast cashier is built under root, next to the shop rather than inside it.
        shop.FastCashier = FastCashier(root);
        ShoppingCartController cart = Build.Panel("Cart", root).AddComponent<ShoppingCartController>();
        cart.MainShop = ms;
        // The cart writes its text to the label inside the top panel's CartButton, not to a label
        // of its own.
        cart.CartLabel = ms.CartButton.GetComponentInChildren<UILabel>();
        cart.CartParent = Build.Panel("CartParent", cart.gameObject);
        // Uses the same row layout as the fast cashier's FastCartItemPrefab, but as a separately
        // built prefab with a different name.
        cart.CartItemPrefab = CartRow("CartItemPrefab");
        cart.FXAddPrefab = Build.Prefab("FXAddPrefab");
        // The FXAddCartView's Sprite is the UISprite on the same prefab object.
        cart.FXAddPrefab.AddComponent<FXAddCartView>().Sprite = cart.FXAddPrefab.AddComponent<UISprite>();
        cart.EnoughColor = Color.white;
        // The cart's two colours are plain white and pure red (r 1, g 0, b 0).
        cart.NotEnoughColor = new Color(1f, 0f, 0f);
        Build.Fields(cart, cart.gameObject, "MyGoldLabel", "TotalPriceLabel", "RestGoldLabel", "BuyButton", "BackButton", "BuyErrorTipLabel");
    }

    /// <summary>
    /// Writes go into the public instance field of c's runtime type named field. GetField returns
    /// null for an unknown name, so SetValue then throws; every Types entry therefore needs its
    /// four matching fields.
    /// </summary>
    static void Set(Component c, string field, GameObject go) { c.GetType().GetField(field).SetValue(c, go); }

    // A shelf item: icon, name, price or "owned", the selected mark, and the menu on its back (cancel, add to cart).
    static GameObject ItemPrefab()
    {
        GameObject item = Build.Prefab("ItemPrefab");
        Build.Box(item, 200, 140);
        AvatarItemView v = item.AddComponent<AvatarItemView>();
        v.Icon = Build.Obj("Icon", item).AddComponent<UISprite>();
        Build.Fields(v, item, "NameLabel", "PriceLabel");
        // HaveLabel holds the label's GameObject, not the UILabel.
        v.HaveLabel = Build.Label("HaveLabel", item, "已拥有").gameObject;
        // The selected mark and the back menu both start inactive.
        v.Selected = Build.Obj("Selected", item, 0, 0, false);
        v.Selected.AddComponent<UISprite>().spriteName = "Selected";
        v.Menu = Build.Obj("Menu", item, 0, 0, false);
        v.CancelButton = Build.Button("CancelSprite", v.Menu, "取消试穿"); // TakeOff knows it by this name
        v.AddToCartButton = Build.Button("AddToCartButton", v.Menu, "加入购物车");
        return item;
    }

    // A cart row (the cart's and the fast cashier's).
    static GameObject CartRow(string name)
    {
        GameObject row = Build.Prefab(name);
        CartItemView c = row.AddComponent<CartItemView>();
        c.Icon = Build.Obj("Icon", row).AddComponent<UISprite>();
        Build.Fields(c, row, "NameLabel", "PriceLabel", "DeleteButton");
        return row;
    }

    // What leaving with unpaid try-ons opens: the list with its totals, buy or leave; after buying, leave (and save).
    static FastCashierController FastCashier(GameObject root)
    {
        GameObject go = Build.Obj("FastCashier", root, 0, 0, false);
        FastCashierController fc = go.AddComponent<FastCashierController>();
        fc.WarningPanel = Build.Obj("WarningPanel", go);
        Build.Fields(fc, fc.WarningPanel, "HaveGoldLabel", "TotalPriceLabel", "RestGoldLabel", "BuyPart", "DontBuyButton");
        fc.WarningDetailLabel = Build.Label("WarningDetailLabel", fc.WarningPanel, "试穿中的商品还没有购买").gameObject;
        fc.BuyErrorTip = Build.Label("BuyErrorTip", fc.WarningPanel, "");
        fc.BuyErrorTip.gameObject.SetActive(false);
        fc.WaitingPart = Build.Obj("WaitingPart", fc.WarningPanel, 0, 0, false);
        Build.Label("WaitingLabel", fc.WaitingPart, "购买中...");
        // BuyButton is created inside BuyPart, which Build.Fields made on the WarningPanel call
        // above, so that call must come first.
        Build.Fields(fc, fc.BuyPart, "BuyButton");
        // WaitingPart and SuccessPanel are built inactive, and BuyErrorTip is switched off above.
        fc.SuccessPanel = Build.Obj("SuccessPanel", go, 0, 0, false);
        Build.Fields(fc, fc.SuccessPanel, "LeaveButton", "StayButton");
        fc.SuccessDetailLabel = Build.Label("SuccessDetailLabel", fc.SuccessPanel, "购买成功").gameObject;
        fc.CartGrid = Build.Obj("CartGrid", go, 0, 200);
        fc.CartListPanel = Build.Panel("CartListPanel", fc.CartGrid);
        // The collapse button sits at (110, -340) relative to CartGrid, which itself sits at y
        // 200.
        fc.CartListBackButton = Build.Button("CartListBackButton", fc.CartGrid, "收起", 110, -340);
        fc.FastCartItemPrefab = CartRow("FastCartItemPrefab");
        return fc;
    }
}
