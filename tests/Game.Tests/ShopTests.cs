// ShopScene; then the rules it rests on (covered parts, totals and the coin check, the saved avatar, the kept cart).
using System;
using System.IO;
using System.Linq;
using cn.sharesdk.unity3d;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The tests find everything by object name. Shelf tabs are named by number ("2", "3_F", "4", "6",
/// "7", "8"), and items are named by ID under their shelf, such as "Hair/12010".
/// </summary>
public class ShopTests
{
    // 小明 (male, 2000 coins) wears hair 12010, clothes 16001 and pants 17001, the rest bare; 小红 (female) wears dress 29001.
    const string Ming = "13300000001", Hong = "13300000002";

    /// <summary>
    /// Signs in with the given phone and walks to the shop. The caller owns the returned Harness
    /// and must dispose it.
    /// </summary>
    static Harness ToShop(string phone = Ming)
    {
        Harness h = new Harness();
        h.SignIn(phone);
        Enter(h);
        return h;
    }

    // MainScene → MyCardScene → ShopScene, with the face shelf filled.
    static void Enter(Harness h)
    {
        h.Do("click ShopBtn");
        // The scene name and the removal of the Transition(Clone) overlay are waited for together,
        // so no click lands while the overlay is still up.
        h.Until(() => h.Scene == "MyCardScene" && GameObject.Find("Transition(Clone)") == null, "MyCardScene");
        h.Do("click AvatarButton");
        // The presence of the first face item is the sign that ShopScene has built its face shelf.
        h.Until(() => h.Find("Face/4001") != null, "ShopScene");
        h.Wait(0.3);
    }

    static void Click(Harness h, params string[] names)
    {
        // Each name is clicked in turn with 0.3 s after it, so the UI has settled before the next
        // name is looked up.
        foreach (string n in names)
        {
            h.Do("click " + n);
            h.Wait(0.3);
        }
    }

    /// <summary>
    /// An item counts as marked when a child named Selected exists under it.
    /// </summary>
    static bool Marked(Harness h, string item) { return h.Find(item + "/Selected") != null; }

    /// <summary>
    /// Looks inside the model, the first child of ModelParent, for a body part by name. It reads
    /// the part's own active flag, not whether its parents are active.
    /// </summary>
    static bool PartShown(Harness h, string part) { return h.Find("ModelParent").transform.GetChild(0).Find(part).gameObject.activeSelf; }

    /// <summary>
    /// Reads the account for a phone while holding State.Lock, the same lock these tests take
    /// whenever they touch server state.
    /// </summary>
    static T Server<T>(Harness h, string phone, Func<Account, T> f) { lock (h.Server.State.Lock) return f(h.Server.State.ByPhone(phone)); }

    static string Saved(Harness h, string phone, params string[] parts)
    {
        // Joins the saved avatar values of the named parts in the order given. For example,
        // "Hair", "Clothes" gives "12010,16001" for the seeded male player.
        return Server(h, phone, a => string.Join(",", parts.Select(p => a.Avatar[p])));
    }

    [Fact]
    public void ShelvesByCategoryAndGender()
    {
        using (Harness h = ToShop())
        {
            // Lists the face shelf's children except its FaceReset button, in order, which leaves
            // only the three faces offered.
            Assert.Equal(new[] { "4001", "4002", "4003" }, h.Find("AvatarShop/Face").transform.Cast<Transform>().Select(t => t.name).Where(n => n != "FaceReset"));
            Assert.True(h.Shown("Face/4001/HaveLabel") && Marked(h, "Face/4001"));
            Assert.Equal("120", h.Get<UILabel>("Face/4002/PriceLabel").text);
            Assert.False(h.Shown("Face/4002/HaveLabel"));
            // Opening the hair tab "2" hides the face shelf.
            Click(h, "2");
            Assert.False(h.Shown("Face/4001"));
            Assert.True(h.Shown("Hair/12009/HaveLabel") && h.Shown("Hair/12010/HaveLabel") && Marked(h, "Hair/12010"));
            Assert.Equal("260", h.Get<UILabel>("Hair/12011/PriceLabel").text);
            // The male player has no female tab "3_F", and the female player below has no male tab
            // "3_M".
            Assert.Null(h.Find("3_F"));
        }
        using (Harness h = ToShop(Hong))
        {
            Assert.Null(h.Find("3_M"));
            Click(h, "3_F");
            Assert.True(Marked(h, "Dress/29001") && h.Shown("Dress/29001/HaveLabel"));
            Assert.Equal("1200", h.Get<UILabel>("Dress/29002/PriceLabel").text);
        }
    }

    [Fact]
    public void WearTakeOffAndResetAll()
    {
        using Harness h = ToShop();
        // Wearing 12009 moves the mark off 12010. AllResetButton brings back what was worn on
        // entry, and HairReset then marks 12009, which leaving the shop saves through reply 107.
        Click(h, "2", "Hair/12009");
        Assert.True(Marked(h, "Hair/12009") && !Marked(h, "Hair/12010"));
        Click(h, "AllResetButton");
        Assert.True(Marked(h, "Hair/12010") && !Marked(h, "Hair/12009"));
        Click(h, "HairReset");
        Assert.True(Marked(h, "Hair/12009") && !Marked(h, "Hair/12010"));
        Click(h, "BackButton");
        h.Until(() => h.Scene == "MyCardScene", "MyCardScene");
        h.Until(() => Saved(h, Ming, "Hair") == "12009", "107");
    }

    [Fact]
    public void TryOnAndCancel()
    {
        using Harness h = ToShop();
        // Trying on suit 18001 marks it, opens its add-to-cart menu and hides the pants.
        // CancelSprite undoes all three.
        Click(h, "8", "Suit/18001");
        Assert.True(Marked(h, "Suit/18001") && h.Shown("Suit/18001/Menu/AddToCartButton"));
        Assert.False(PartShown(h, "Pants"));
        Click(h, "CancelSprite");
        Assert.False(Marked(h, "Suit/18001") || h.Shown("Suit/18001/Menu/AddToCartButton"));
        Assert.True(PartShown(h, "Pants"));
    }

    [Fact]
    public void CartAddOpenDeleteBuy()
    {
        using Harness h = ToShop();
        // The suit and the clothes are each added, so the cart label counts two rows.
        Click(h, "8", "Suit/18002", "AddToCartButton", "6", "Clothes/16002", "AddToCartButton");
        Assert.Equal("购物车(2)", h.Get<UILabel>("CartButton/Label").text);
        Assert.False(h.Shown("Cart/BuyButton"));
        Click(h, "CartButton");
        h.Wait(0.5);
        Assert.True(h.Shown("Cart/BuyButton"));
        // 2000 coins minus 1950 leaves 50. After the suit row is deleted the total is 450, so the
        // suit costs 1500.
        Assert.Equal(("1950", "50"), (h.Get<UILabel>("TotalPriceLabel").text, h.Get<UILabel>("RestGoldLabel").text));
        // Each added row is sent to the server (401) and stored in the account's Cart.
        h.Until(() => Server(h, Ming, a => a.Cart.Count) == 2, "401");

        // The first DeleteButton found belongs to the suit row, since only 16002 is left
        // afterwards.
        Click(h, "DeleteButton");
        Assert.Equal(("购物车(1)", "450"), (h.Get<UILabel>("CartButton/Label").text, h.Get<UILabel>("TotalPriceLabel").text));
        h.Until(() => Server(h, Ming, a => a.Cart.Count == 1 && a.Cart[0].ItemID == 16002), "401 -1");

        Click(h, "BuyButton");
        // Buying the remaining row (reply 105): 2000 − 450 = 1550 coins.
        h.Until(() => h.Get<UILabel>("MyGoldLabel").text == "1550", "105");
        h.Wait(0.1);
        Assert.Equal("购物车", h.Get<UILabel>("CartButton/Label").text);
        Assert.True(DataManager.player.HaveItem(16002) && h.Shown("Clothes/16002/HaveLabel"));
        Assert.True(Server(h, Ming, a => a.Bag.ContainsKey(16002) && a.FCoin == 1550));
        // After the purchase the label loses its count, the item shows as owned, and the server's
        // cart drains to empty.
        h.Until(() => Server(h, Ming, a => a.Cart.Count) == 0, "cart emptied");
    }

    [Fact]
    public void LeaveThroughTheFastCashier()
    {
        using Harness h = ToShop();
        Click(h, "Face/4002", "BackButton");
        // Leaving with a worn but unpaid face opens the fast cashier: one row priced 120, so 2000
        // − 120 = 1880.
        Assert.Equal(("微笑脸", "120", "1880"), (h.Get<UILabel>("FastCartItemPrefab(Clone)/NameLabel").text,
            h.Get<UILabel>("FastCashier/WarningPanel/TotalPriceLabel").text, h.Get<UILabel>("FastCashier/WarningPanel/RestGoldLabel").text));
        Click(h, "FastCashier/WarningPanel/BuyPart/BuyButton");
        h.Until(() => h.Shown("LeaveButton"), "105");
        Assert.True(Server(h, Ming, a => a.Bag.ContainsKey(4002) && a.FCoin == 1880));
        Click(h, "LeaveButton");
        h.Until(() => h.Scene == "MyCardScene", "MyCardScene");
        h.Until(() => Saved(h, Ming, "Face") == "4002", "107");
    }

    [Fact]
    public void PhotoIsShared()
    {
        using Harness h = ToShop();
        // DownloadBtn takes a photo and shows it in ConfirmTex, while the reset and back buttons
        // stay visible.
        Click(h, "DownloadBtn");
        h.Until(() => h.Shown("ConfirmTips/EnterButton"), "the photo");
        Assert.NotNull(h.Get<UITexture>("ConfirmTex").mainTexture);
        Assert.True(h.Shown("AllResetButton") && h.Shown("TopPanel/BackButton"));

        string shared = null;
        ShareSDK sdk = Camera.main.GetComponent<ShareSDK>();
        ShareSDK.ShareResultEvent handler = sdk.shareHandler;
        // Wraps the SDK's share handler so the test records the result state and platform, then
        // passes the call on to the original handler so the app still reacts to it.
        sdk.shareHandler = (id, state, type, result) => { shared = state + " " + type; handler(id, state, type, result); };
        Click(h, "ConfirmTips/EnterButton");
        h.Until(() => shared != null, "share");
        Assert.Equal("Success SinaWeibo", shared);
        Assert.False(h.Shown("ConfirmTips/EnterButton"));
        // Exactly one screenshot file matching the pattern is written to the data folder.
        Assert.Single(Directory.GetFiles(h.Data, "TalvoToShot*.png"));
    }

    // A suit covers the clothes and pants: the model hides the pants, and leaving with nothing to pay saves them bare.
    [Fact]
    public void SuitCoversClothesAndPantsAndIsSavedInTheirPlace()
    {
        using Harness h = ToShop();
        // Buys the suit through the cart. Once the player owns it, the pants stay hidden.
        Click(h, "8", "Suit/18001", "AddToCartButton", "CartButton", "Cart/BuyButton");
        h.Until(() => DataManager.player.HaveItem(18001), "105");
        Assert.False(PartShown(h, "Pants"));
        Click(h, "Cart/BackButton", "TopPanel/BackButton");
        h.Until(() => h.Scene == "MyCardScene", "MyCardScene");
        // With the suit saved, clothes and pants come back as 16000 and 17000, and hair keeps
        // 12010.
        h.Until(() => Saved(h, Ming, "Suit", "Clothes", "Pants", "Hair") == "18001,16000,17000,12010", "107");
    }

    // Clothes over a dress take the dress off: the pants show again and the dress is saved bare.
    [Fact]
    public void ClothesOverADressTakeItOff()
    {
        using Harness h = ToShop(Hong);
        Assert.False(PartShown(h, "Pants"));
        Click(h, "6", "Clothes/26000");
        Assert.True(PartShown(h, "Pants"));
        Click(h, "BackButton");
        // Clothes and Dress are both saved as 26000, and hair keeps 22002.
        h.Until(() => Saved(h, Hong, "Clothes", "Dress", "Hair") == "26000,26000,22002", "107");
    }

    [Fact]
    public void CartTotalsAndTheCoinCheck()
    {
        using Harness h = ToShop();
        // Three rows: 1500 + 450 + 350 = 2300, which is 300 more than the 2000 coins.
        Click(h, "8", "Suit/18002", "AddToCartButton", "6", "Clothes/16002", "AddToCartButton", "7", "Pants/17002", "AddToCartButton", "CartButton");
        h.Wait(0.5);
        ShoppingCartController cart = ShoppingCartController.Instance;
        Assert.Equal(("2300", "-300"), (cart.TotalPriceLabel.text, cart.RestGoldLabel.text));
        // When over budget, both labels take NotEnoughColor and the cart's Buy button is disabled.
        Assert.True(cart.TotalPriceLabel.color == cart.NotEnoughColor && cart.RestGoldLabel.color == cart.NotEnoughColor);
        Assert.Contains("Cart/BuyButton: button disabled", h.Do("show"));
        Click(h, "DeleteButton");
        // Deleting the suit row leaves 450 + 350 = 800 and 2000 − 800 = 1200, so the labels go
        // back to EnoughColor and Buy is enabled.
        Assert.Equal(("800", "1200"), (cart.TotalPriceLabel.text, cart.RestGoldLabel.text));
        Assert.True(cart.TotalPriceLabel.color == cart.EnoughColor);
        Assert.Contains("Cart/BuyButton: button\n", h.Do("show"));
    }

    // The fast cashier's own totals and coin check; a removed row closes up the list; leaving without buying saves nothing.
    [Fact]
    public void FastCashierTotalsRowsAndLeavingWithoutBuying()
    {
        using Harness h = ToShop();
        // The three items are only tried on, never added to the cart, yet leaving lists all three
        // in the fast cashier.
        Click(h, "8", "Suit/18002", "6", "Clothes/16002", "7", "Pants/17002", "BackButton");
        FastCashierController fc = h.Find("FastCashier").GetComponent<FastCashierController>();
        Assert.Equal(("2300", "-300"), (fc.TotalPriceLabel.text, fc.RestGoldLabel.text));
        Assert.True(fc.RestGoldLabel.color == ShoppingCartController.Instance.NotEnoughColor);
        Assert.Contains("BuyPart/BuyButton: button disabled", h.Do("show"));

        Click(h, "CartListPanel/FastCartItemPrefab(Clone)/DeleteButton");
        h.Wait(0.5);
        // The rows are 170 apart, so after the top row is deleted the two rows left move up to y 0
        // and −170.
        Assert.Equal(new[] { 0f, -170f }, fc.CartListPanel.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.localPosition.y));
        Assert.Equal(("800", "1200"), (fc.TotalPriceLabel.text, fc.RestGoldLabel.text));
        Assert.Contains("BuyPart/BuyButton: button\n", h.Do("show"));

        // DontBuyButton leaves the shop without paying. The entry outfit is saved, with the suit
        // as 0.
        Click(h, "DontBuyButton");
        h.Until(() => h.Scene == "MyCardScene", "MyCardScene");
        h.Wait(0.5);
        Assert.Equal("12010,16001,17001,0", Saved(h, Ming, "Hair", "Clothes", "Pants", "Suit"));
    }

    // An item tried on and put in the cart, then another shelf opened: the fast cashier's delete still takes it off.
    [Fact]
    public void FastCashierDeleteTakesOffAnItemOfAClosedShelf()
    {
        using Harness h = ToShop();
        // The suit is tried on and added, and the hat shelf "4" is opened before leaving. Deleting
        // its row then brings the totals to 0 and 2000 and shows the pants again.
        Click(h, "8", "Suit/18001", "AddToCartButton", "4", "BackButton", "CartListPanel/FastCartItemPrefab(Clone)/DeleteButton");
        FastCashierController fc = h.Find("FastCashier").GetComponent<FastCashierController>();
        Assert.Equal(("0", "2000"), (fc.TotalPriceLabel.text, fc.RestGoldLabel.text));
        Assert.True(PartShown(h, "Pants"));
    }

    // Reset-all from another shelf: the hat is taken off without marking the face shelf's bare face as the hat's.
    [Fact]
    public void ResetAllFromAnotherShelfKeepsEachShelfsMark()
    {
        using Harness h = ToShop();
        // Wears hat 14002, goes to the face tab "0" and resets all, then checks the hat shelf and
        // the face tab again. The face shelf must still mark its own first face.
        Click(h, "4", "Hat/14002", "0", "AllResetButton", "4", "Hat/14002", "0");
        Assert.True(Marked(h, "Face/4001"));
    }

    // The cart lives on the server (401): a new sign-in finds it once, and a row deleted is gone for good.
    [Fact]
    public void CartIsKeptOnTheServerAcrossASignIn()
    {
        using Harness h = ToShop(Hong);
        Click(h, "Face/4004", "AddToCartButton");
        h.Until(() => Server(h, Hong, a => a.Cart.Count) == 1, "401");

        // Start restarts the app, and the saved sign-in leads to MainScene on its own. The cart
        // row is then read back from the server.
        h.Start();
        h.Until(() => h.Scene == "MainScene", "auto sign-in");
        Enter(h);
        h.Wait(0.3);
        Assert.Equal("购物车(1)", h.Get<UILabel>("CartButton/Label").text);
        Click(h, "CartButton", "DeleteButton");
        h.Until(() => Server(h, Hong, a => a.Cart.Count) == 0, "401 -1");

        h.Start();
        h.Until(() => h.Scene == "MainScene", "auto sign-in");
        Enter(h);
        h.Wait(0.3);
        // With the row deleted on the server, the next start shows the label without a count.
        Assert.Equal("购物车", h.Get<UILabel>("CartButton/Label").text);
    }
}
