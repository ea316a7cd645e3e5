// MainScene.
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainTests
{
    [Fact]
    public void RedPacketPaysOnce()
    {
        using Harness h = new Harness();
        h.SignIn();
        // The signed-in player starts at 2000 gold, and the red packet can still be claimed.
        Assert.Equal("2000", h.Get<Text>("Goldtex").text);
        Assert.True(AppController.Instance.CanGetMoney);

        h.Do("click RedBagIcon");
        h.Until(() => h.Shown("CanGetMoney/GetMoneyText"), "402");
        // 2000 plus the packet's 100 gives 2100, and the icon switches to the opened sprite.
        Assert.Equal("2100", h.Get<Text>("Goldtex").text);
        Assert.Equal("新年发红包了，给你100块钱，省着点花", h.Get<Text>("GetMoneyText").text);
        Assert.Equal("OpenRedBag", h.Get<Image>("RedBagIcon").sprite.name);

        h.Do("click Col");
        Assert.False(h.Shown("CanGetMoney/GetMoneyText"));
        // After the popup is closed, a second click shows the refusal text instead of paying.
        h.Do("click RedBagIcon");
        Assert.True(h.Shown("CantGetMoney/CantGetMoneyText"));
        h.Wait(1);
        // One second later the label and the server's stored coin are both still 2100, so the
        // packet paid exactly once.
        Assert.Equal("2100", h.Get<Text>("Goldtex").text);
        lock (h.Server.State.Lock) Assert.Equal(2100, h.Server.State.ByPhone("13300000001").FCoin);
    }

    [Theory]
    [InlineData("MessageBtn", "MessageScene")]
    [InlineData("OptionBtn", "SystemScene")]
    [InlineData("FindBtn", "UserListScene")]
    [InlineData("ShopBtn", "MyCardScene")]
    [InlineData("StageBtn", "RoomListScene")]
    [InlineData("ChatWallBtn", "WallScene")]
    public void WaysOutOfMainScene(string button, string scene)
    {
        using Harness h = new Harness();
        h.SignIn();
        h.Do("click " + button);
        // Also waits for the transition object to be destroyed, so the scene is fully entered.
        h.Until(() => h.Scene == scene && GameObject.Find("Transition(Clone)") == null, scene);
        // UserListScene is reached only after the card list has been filled.
        if (scene == "UserListScene") Assert.NotEmpty(AppController.Instance.UserCardDataList);
    }

    [Fact]
    public void BuildingsAndMascot()
    {
        using Harness h = new Harness();
        h.SignIn();
        h.Do("touch QieNiang");
        string said = h.Get<UILabel>("Speak").text;
        // The speech line is picked from this set of ten, so the test checks only that it is one
        // of them.
        Assert.Contains(said, new[] { "呵呵，我要去洗澡了。", "把你的脏手拿开！", "一百块都不给我 还想……", "杀啊！突突突！", "老王啊，来，快里边儿坐！",
            "来看春晚啊~", "里番更新啦！", "你是一个好人。", "瓜子 花生 爆米花~啤酒 饮料 矿泉水~", "来不及解释了！上车！！" });

        h.Do("click RedBagIcon");
        h.Until(() => h.Shown("CanGetMoney/GetMoneyText"), "popup");
        // While the red packet popup is open, touching a building gets the blocking marker, and
        // the scene stays put for a second.
        h.Do("touch OptionBuild");
        Assert.NotNull(h.Find("MarkParent").GetComponentInChildren<CantMouseDown>());
        h.Wait(1);
        Assert.Equal("MainScene", h.Scene);

        h.Do("click Col");
        // Once the popup is closed, the same touch gets the clickable marker and leads to
        // SystemScene.
        h.Do("touch OptionBuild");
        Assert.NotNull(h.Find("MarkParent").GetComponentInChildren<MouseDown>());
        Assert.Null(h.Find("MarkParent").GetComponentInChildren<CantMouseDown>());
        h.Until(() => h.Scene == "SystemScene", "SystemScene");
    }
}
