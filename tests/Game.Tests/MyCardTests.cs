// MyCardScene; then the rules it rests on (age and constellation from a birthday, the location string).
using System;
using System.IO;
using cn.sharesdk.unity3d;
using UnityEngine;
using Xunit;

public class MyCardTests
{
    // Signs in as 小明 (born 1995-3-12, 广东-深圳-南山区) and opens MyCardScene from MainScene's shop button.
    static Harness ToMyCard()
    {
        // The harness is returned undisposed; each caller disposes it with using.
        Harness h = new Harness();
        h.SignIn();
        h.Do("click ShopBtn");
        h.Until(() => h.Scene == "MyCardScene" && GameObject.Find("Transition(Clone)") == null, "MyCardScene");
        h.Wait(0.2);
        return h;
    }

    static void ToProfile(Harness h)
    {
        h.Do("click HeadButton");
        // Gives the profile panel half a second to appear before its controls are used.
        h.Wait(0.5);
    }

    // AgeButton, then the wheel's columns in order (year, month, day) as far as given, then EnterButton.
    static void PickBirthday(Harness h, params string[] ymd)
    {
        h.Do("click AgeButton");
        h.Wait(0.5);
        // Only as many columns as are given get set; the rest keep what the wheel shows, so
        // passing just "1990" changes only the year.
        for (int i = 0; i < ymd.Length; i++) h.Pick(new[] { "Year", "Month", "Day" }[i], ymd[i]);
        h.Do("click ChooseBirthdayPanel/EnterButton");
        h.Wait(0.5);
    }

    static void PickLocation(Harness h, params string[] ids)
    {
        foreach (string id in ids)
        {
            h.Do("click " + id);
            // Each click opens the next level, so the pause lets that panel appear before its
            // entry is clicked.
            h.Wait(0.6);
        }
    }

    [Fact]
    public void OverviewAndItsButtons()
    {
        using Harness h = ToMyCard();
        // The seeded player has 2000 coins.
        Assert.Equal("2000", h.Get<UILabel>("Fcoin").text);
        Assert.NotNull(h.Find("Model/MaleBase(Clone)").GetComponent<PlayerRotateController>());
        foreach (string b in new[] { "VoiceButton", "TageButton", "CardButton" })
        {
            h.Do("click " + b);
            // Each of these three buttons only shows the not-yet-open tip.
            Assert.Equal("暂未开放_(:з」∠)_", h.Tip);
        }
        h.Do("click AvatarButton");
        h.Until(() => h.Scene == "ShopScene", "ShopScene");
    }

    [Fact]
    public void ProfilePanel()
    {
        using Harness h = ToMyCard();
        ToProfile(h);
        // The harness computes the age from today's date, so the check holds on any day; 12 March
        // falls in 双鱼座.
        Assert.Equal(("小明", "男", Harness.Age(1995, 3, 12) + "", "双鱼座", "广东-深圳-南山区"),
            (h.Get<UILabel>("NickName").text, h.Get<UILabel>("Gender").text, h.Get<UILabel>("Age").text, h.Get<UILabel>("Star").text, h.Get<UILabel>("Address").text));
        Assert.False(h.Shown("MainPanel/AvatarButton"));
    }

    [Fact]
    public void Nickname()
    {
        using Harness h = ToMyCard();
        ToProfile(h);
        h.Do("click NickNameButton");
        h.Wait(0.5);
        Assert.Equal("小明", h.Get<UIInput>("InPutname").value);
        h.Do("type InPutname 明明");
        h.Do("click SaveButton");
        // Save asks for confirmation first; the change reaches the server only after EnterButton
        // is clicked.
        Assert.Equal("确认修改昵称吗？", h.Get<UILabel>("ConfirmBox/NoticeLabel").text);
        h.Do("click ConfirmBox/EnterButton");
        h.Until(() => h.Tip == "你的新名字已经被勉强认可了~", "304");
        // Request 304 stored the new nickname for the player's phone number.
        lock (h.Server.State.Lock) Assert.Equal("明明", h.Server.State.ByPhone("13300000001").Nickname);
        h.Do("click ChangeNamePanel/BackButton");
        h.Wait(0.5);
        Assert.True(h.Shown("PlayerPanel/NickName"));
        Assert.Equal("明明", h.Get<UILabel>("NickName").text);
    }

    [Fact]
    public void Birthday()
    {
        using Harness h = ToMyCard();
        ToProfile(h);
        PickBirthday(h, "1990", "08", "23");
        Assert.False(h.Shown("ChooseBirthdayPanel/EnterButton"));
        // 23 August is the first day of 处女座, and the wheel panel closes on Enter.
        Assert.Equal((Harness.Age(1990, 8, 23) + "", "处女座"), (h.Get<UILabel>("Age").text, h.Get<UILabel>("Star").text));

        // a birthday still to come this year: one year less
        DateTime next = DateTime.Today.AddDays(1);
        // Tomorrow's month and day make a birthday not yet reached this year, so the age must be
        // one less than the year difference.
        PickBirthday(h, "1990", next.ToString("MM"), next.ToString("dd"));
        Assert.Equal(Harness.Age(1990, next.Month, next.Day) + "", h.Get<UILabel>("Age").text);
    }

    [Fact]
    public void Location()
    {
        using Harness h = ToMyCard();
        ToProfile(h);
        h.Do("click LocationButton");
        h.Wait(0.5);
        // Entries are named by numeric code and labelled with full names.
        Assert.Equal("浙江省", h.Get<UILabel>("ChooseLocationFirstPanel/330000").text);
        PickLocation(h, "330000", "330200", "330203");
        Assert.False(h.Shown("LocationPanel/BackButton"));
        // After a district is chosen the panel closes, and both the label and the player data hold
        // the full three-level names joined by dashes.
        Assert.Equal("浙江省-宁波市-海曙区", h.Get<UILabel>("Address").text);
        Assert.Equal("浙江省-宁波市-海曙区", DataManager.player.GetLocation());

        // reopened after a district, Back closes the view
        h.Do("click LocationButton");
        h.Wait(0.5);
        h.Do("click LocationPanel/BackButton");
        h.Wait(0.5);
        Assert.False(h.Shown("LocationPanel/BackButton"));
    }

    [Fact]
    public void BackFromTheProfileSavesItForTheNextSignIn()
    {
        using Harness h = ToMyCard();
        ToProfile(h);
        PickBirthday(h, "1990");
        h.Do("click LocationButton");
        h.Wait(0.5);
        PickLocation(h, "110000", "110100", "110105");
        h.Do("click PlayerPanel/BackButton");
        // Leaving the profile sends request 530; this waits until the server holds the new
        // location.
        h.Until(() => { lock (h.Server.State.Lock) return h.Server.State.ByPhone("13300000001").Location == "北京市-北京市-朝阳区"; }, "530");

        // Restarts the app, which signs in again and reloads the player from the server, so the
        // values checked below come from storage.
        h.Start();
        h.Until(() => h.Scene == "MainScene", "auto sign-in");
        // Picking only the year leaves the month and day at 1 here.
        Assert.Equal((1990, 1, 1, "北京市-北京市-朝阳区"), (DataManager.player.GetBirthday().Year, DataManager.player.GetBirthday().Month,
            DataManager.player.GetBirthday().Day, DataManager.player.GetLocation()));
    }

    [Fact]
    public void HeadPhoto()
    {
        using Harness h = ToMyCard();
        ToProfile(h);
        h.Do("click PlayerPanel/Head");
        // Clicking the head picks a photo, sets it as the head id and shows it in the panel.
        h.Until(() => DataManager.player.GetHeadID() == "photo-picked" && h.Get<UITexture>("PlayerPanel/Head").mainTexture.name == "photo-picked", "new head");
        h.Do("click PlayerPanel/BackButton");
        // After Back, the main panel's head is loaded again from what the server returned.
        h.Until(() => h.Get<UITexture>("MainPanel/HeadButton")?.mainTexture.name == "photo-picked", "head from the server");
        lock (h.Server.State.Lock) Assert.Equal("photo-picked", h.Server.State.ByPhone("13300000001").HeadID);
    }

    [Fact]
    public void CardPreviewFlipsAndShares()
    {
        using Harness h = ToMyCard();
        h.Do("click PreviewButton");
        h.Wait(0.5);
        Assert.Equal(("小明", "UIPublic_Icon_Male", "4"), (h.Get<UILabel>("NameLabel").text, h.Get<UISprite>("SexSprite").spriteName, h.Get<UILabel>("FansLabel").text));
        // The front of the card shows the name, sex icon and fan count; the back is not built yet.
        Assert.Null(h.Find("BackParent"));
        h.Do("click CardPanel/Head");
        h.Wait(0.5);
        Assert.Null(h.Find("FrontParent"));
        // Once flipped, the front is removed and the back shows the location with spaces in place
        // of dashes.
        Assert.Equal(("男", "双鱼座", "广东 深圳 南山区"), (h.Get<UILabel>("SexLabel").text, h.Get<UILabel>("ConstellationLabel").text, h.Get<UILabel>("AdressLabel").text));

        string shared = null;
        ShareSDK sdk = Camera.main.GetComponent<ShareSDK>();
        ShareSDK.ShareResultEvent handler = sdk.shareHandler;
        // Wraps the existing handler so the result is recorded and the scene still gets its
        // callback.
        sdk.shareHandler = (id, state, type, result) => { shared = state + " " + type; handler(id, state, type, result); };
        h.Do("click ShareBtn");
        h.Until(() => shared != null, "share");
        Assert.Equal("Success SinaWeibo", shared);
        // Sharing writes exactly one screenshot into the data folder.
        Assert.Single(Directory.GetFiles(h.Data, "TalvoToShot*.png"));
    }

    [Theory]
    [InlineData(3, 21, "Aries", "Pisces")]
    [InlineData(4, 20, "Taurus", "Aries")]
    [InlineData(5, 21, "Gemini", "Taurus")]
    [InlineData(6, 22, "Cancer", "Gemini")]
    [InlineData(7, 23, "Leo", "Cancer")]
    [InlineData(8, 23, "Virgo", "Leo")]
    [InlineData(9, 23, "Libra", "Virgo")]
    [InlineData(10, 24, "Scorpio", "Libra")]
    [InlineData(11, 23, "Sagittarius", "Scorpio")]
    [InlineData(12, 22, "Capricorn", "Sagittarius")]
    [InlineData(1, 20, "Aquarius", "Capricorn")]
    [InlineData(2, 19, "Pisces", "Aquarius")]
    public void AgeAndConstellationFromABirthday(int month, int firstDay, string sign, string signBefore)
    {
        Player p = new Player();
        // firstDay is the first day of the sign: 3-21 gives Aries while 3-20 still gives Pisces.
        // The smallest firstDay is 19, so the day before is always a valid date.
        p.SetBirthday(1990, month, firstDay);
        Assert.Equal((sign, Harness.Age(1990, month, firstDay)), (p.GetConstellation(), p.GetAge()));
        p.SetBirthday(1990, month, firstDay - 1);
        Assert.Equal(signBefore, p.GetConstellation());
    }

    [Fact]
    public void LocationStringAcrossThreeLevelsAndItsBackSteps()
    {
        using Harness h = ToMyCard();
        ToProfile(h);
        h.Do("click LocationButton");
        h.Wait(0.5);
        h.Do("click LocationPanel/BackButton");
        h.Wait(0.5);
        // Back at the first level closes the view and keeps the old short form 广东-深圳-南山区.
        Assert.False(h.Shown("LocationPanel/BackButton"));
        Assert.Equal("广东-深圳-南山区", h.Get<UILabel>("Address").text);

        h.Do("click LocationButton");
        h.Wait(0.5);
        PickLocation(h, "110000");
        // Back after a province returns to the province list, and Back after a city returns to
        // that province's city list, where 440300 is shown.
        h.Do("click LocationPanel/BackButton");
        h.Wait(0.5);
        Assert.True(h.Shown("ChooseLocationFirstPanel/440000"));
        PickLocation(h, "440000", "440100");
        h.Do("click LocationPanel/BackButton");
        h.Wait(0.5);
        Assert.True(h.Shown("ChooseLocationSecondPanel/440300"));
        PickLocation(h, "440300", "440305");
        // The final string uses full names, unlike the seeded one.
        Assert.Equal("广东省-深圳市-南山区", h.Get<UILabel>("Address").text);
    }
}
