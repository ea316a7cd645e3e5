// LoginScene.
using System;
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void SignInWithItsThreeMistakes()
    {
        using Harness h = new Harness();
        h.Do("click GOButton");
        h.Do("click SigninButton");
        // With no phone typed, the phone tip shows.
        Assert.Equal("请正确填写手机号", h.Tip);
        // Ten digits are one too few, so the same tip shows.
        h.Do("type UsernameInput 1330000000");
        h.Do("type PasswordInput 123456");
        h.Do("click SigninButton");
        Assert.Equal("请正确填写手机号", h.Tip);
        h.Do("type UsernameInput 13300000001");
        // The command with no text empties the field.
        h.Do("type PasswordInput");
        h.Do("click SigninButton");
        Assert.Equal("*Empty password.", h.Tip);

        h.Do("type PasswordInput 999999");
        h.Do("click SigninButton");
        // While sign-in is pending the button shows as disabled.
        Assert.Contains("SigninButton: button disabled", h.Do("show"));
        // The server's refusal shows as its bare code, after which the button line reads plain
        // "button" again.
        h.Until(() => h.Tip == "10003", "wrong password tip");
        Assert.Contains("SigninButton: button\n", h.Do("show"));

        h.SignIn();
        // The seeded account shows 2000 gold in a UnityEngine.UI.Text, not a UILabel.
        Assert.Equal("2000", h.Get<UnityEngine.UI.Text>("Goldtex").text);
    }

    [Fact]
    public void SecondStartSignsInByItself()
    {
        using Harness h = new Harness();
        h.SignIn("13300000002");
        h.Start();
        // Start keeps the data folder, so the app signs in again without input, as player 10002.
        h.Until(() => h.Scene == "MainScene", "auto sign-in");
        Assert.Equal(10002, DataManager.player.GetPlayerID());
    }

    [Fact]
    public void RegisterThenSignInWithTheNewPhone()
    {
        using Harness h = new Harness();
        h.Do("click GOButton");
        h.Do("click RegisterBtn");
        h.Wait(0.5);
        h.Do("type MobileInput 1391234567");
        // Ten digits keep the code button disabled.
        Assert.Contains("GetVCodeBtn: button disabled", h.Do("show"));
        h.Do("type MobileInput 12312345678");
        h.Do("click GetVCodeBtn");
        // Eleven digits starting with 12 enable it, but the click is refused with the phone tip.
        Assert.Equal("请正确填写手机号", h.Tip);
        h.Do("type MobileInput 13912345678");
        h.Do("click GetVCodeBtn");
        h.Until(() => h.Find("GetVCodeBtn/Label").GetComponent<UILabel>().text.StartsWith("重新获取"), "count down");
        // The countdown shows in seconds, checked only as a value from 50 to 69.
        Assert.Matches("重新获取[56][0-9]秒", h.Find("GetVCodeBtn/Label").GetComponent<UILabel>().text);

        // Adding one and taking the remainder of 1000000 gives a wrong code that still fits six
        // digits; 999999 becomes 0.
        h.Do("type VCodeInput " + (h.Code("13912345678") + 1) % 1000000);
        h.Do("type RegPwdInput 654321");
        // Next takes no click until ReadToggle is ticked.
        Assert.Contains("takes no click", h.Do("click RegisterNextBtn"));
        h.Do("click ReadToggle");
        h.Do("click RegisterNextBtn");
        Assert.Equal("您输入的验证码有误，请重新输入", h.Tip);
        h.Do("type VCodeInput " + h.Code("13912345678"));
        h.Do("type RegPwdInput 12345");
        h.Do("click RegisterNextBtn");
        // Five characters are refused as too short.
        Assert.Equal("密码过短，请输入至少6位的密码", h.Tip);
        h.Do("type RegPwdInput 654321");
        h.Do("click RegisterNextBtn");
        h.Wait(0.5);

        Assert.True(h.Shown("SexPanel/MaleBtn"));
        h.Do("click FemaleBtn");
        h.Do("click SexNextBtn");
        Assert.Equal("确定选择女性角色吗？", h.Get<UILabel>("ConfirmBox/NoticeLabel").text);
        h.Do("click ConfirmBox/EnterButton");
        h.Wait(0.5);
        // A female choice starts with the female default head.
        Assert.Contains("DataPanel/HeadTex: texture UIPublic_Default_Female", h.Do("show"));
        h.Do("type NickNameInput 花");
        h.Do("click FinishBtn");
        // A one-character nickname is refused.
        Assert.Equal("昵称过短", h.Tip);
        h.Do("type NickNameInput 花花");
        h.Do("click FinishBtn");
        h.Until(() => h.Scene == "MainScene", "MainScene");
        lock (h.Server.State.Lock)
        {
            GameServer.Account a = h.Server.State.ByPhone("13912345678");
            // The account is stored with gender 2 for the female choice.
            Assert.Equal(("花花", 2, "654321"), (a.Nickname, a.Gender, a.Password));
        }

        h.Start();
        h.SignIn("13912345678", "654321");
        Assert.Equal("花花", DataManager.player.GetNickname());
    }

    [Fact]
    public void BirthdayWheelTakesAValidDateAndRefusesAnImpossibleOne()
    {
        using Harness h = new Harness();
        h.ToDataPanel("13912345679");
        h.Do("click SetAgeButton");
        h.Wait(0.5);
        h.Pick("Year", "1996");
        h.Pick("Month", "02");
        h.Pick("Day", "29");
        h.Do("click SetAgePanel/EnterButton");
        h.Wait(0.5);
        // 29 February 1996 is a leap day and is accepted; the button shows the age followed by two
        // spaces and 岁.
        Assert.Equal(Harness.Age(1996, 2, 29) + "  岁", h.Get<UILabel>("SetAgeButton").text);
        Assert.Equal(29, DataManager.player.GetBirthday().Day);
        Assert.False(h.Shown("SetAgePanel/EnterButton"));

        h.Do("click SetAgeButton");
        h.Wait(0.5);
        // Changing only the year keeps 02 and 29, a date 1997 lacks; the tip names it and the
        // stored birthday keeps 1996.
        h.Pick("Year", "1997");
        h.Do("click SetAgePanel/EnterButton");
        Assert.True(h.Shown("Tips/TipText"));
        Assert.Equal("你卜腰骗我，窝虽然书读的少，但是我知道1997 年 2 月 木有 29 介一天 ", h.Get<UILabel>("TipText").text);
        Assert.Equal(1996, DataManager.player.GetBirthday().Year);
        h.Do("click TipsEnterButton");
        // The panel stays open after the tip, so the next picks need no new click on SetAgeButton.
        Assert.Null(h.Find("Tips"));

        // a birthday still to come this year: one year less
        DateTime next = DateTime.Today.AddDays(1);
        h.Pick("Year", "1996");
        h.Pick("Month", next.ToString("MM"));
        h.Pick("Day", next.ToString("dd"));
        h.Do("click SetAgePanel/EnterButton");
        h.Wait(0.5);
        // A birthday tomorrow counts one year less: on 5 March, 6 March gives (3,5) before (3,6),
        // so one is subtracted.
        Assert.Equal(Harness.Age(1996, next.Month, next.Day) + "  岁", h.Get<UILabel>("SetAgeButton").text);
    }

    [Fact]
    public void ForgotPasswordSetsANewOne()
    {
        using Harness h = new Harness();
        h.Do("click GOButton");
        h.Do("click ForgotBtn");
        h.Do("type ForgotMobileInput 13300000003");
        h.Do("click ForgotGetVCodeBtn");
        h.Until(() => h.HasCode("13300000003") && PlayerPrefs.HasKey("VCode"), "302");
        h.Wait(0.1);
        h.Do("type ForgotVCodeInput " + h.Code("13300000003"));
        h.Do("type ForgotPwdInput abcdef");
        h.Do("click ForgotNextBtn");
        // The server confirms the new password with a tip, and the login panel shows again.
        h.Until(() => h.Tip == "密码已修改成功，请重新登陆", "303");
        h.Wait(0.5);
        Assert.True(h.Shown("LoginPanel/SigninButton"));

        h.Do("type UsernameInput 13300000003");
        h.Do("type PasswordInput 123456");
        h.Do("click SigninButton");
        // The old password is now refused with 10003.
        h.Until(() => h.Tip == "10003", "old password refused");
        h.SignIn("13300000003", "abcdef");
    }

    [Fact]
    public void QQSignInRegistersANewAccountThenSignsInAKnownOne()
    {
        using Harness h = new Harness();
        h.Do("click GOButton");
        h.Do("click QQBtn");
        // A first QQ sign-in goes to the sex panel like a registration.
        h.Until(() => h.Shown("SexPanel/MaleBtn"), "sex panel");
        h.Do("click MaleBtn");
        h.Do("click SexNextBtn");
        h.Do("click ConfirmBox/EnterButton");
        h.Wait(0.5);
        // The nickname field comes prefilled with QQ用户.
        Assert.Equal("QQ用户", h.Get<UIInput>("NickNameInput").value);
        h.Do("click FinishBtn");
        h.Until(() => h.Scene == "MainScene", "601 then MainScene");
        // The server stores the account under platform 1 and its openid.
        lock (h.Server.State.Lock) Assert.Equal("QQ用户", h.Server.State.ByPlatform(1, "qq-openid-1").Nickname);

        // With LastLoginWay removed, the restart is driven through GOButton and QQBtn by hand; the
        // known account then reaches MainScene without the sex panel.
        PlayerPrefs.DeleteKey("LastLoginWay");
        h.Start();
        h.Do("click GOButton");
        h.Do("click QQBtn");
        h.Until(() => h.Scene == "MainScene", "602 then MainScene");
        Assert.Equal("QQ用户", DataManager.player.GetNickname());
    }

    [Fact]
    public void HeadPhotoFromThePhone()
    {
        using Harness h = new Harness();
        h.ToDataPanel("13912345680");
        h.Do("click GetPhotoBtn");
        // The picked photo's id is set on the local player first; the head texture then changes
        // from the male default.
        h.Until(() => DataManager.player.GetHeadID() == "photo-picked", "upload");
        h.Until(() => h.Get<UITexture>("HeadTex").mainTexture.name != "UIPublic_Default_Male", "head picture");
        h.Do("type NickNameInput 头像");
        h.Do("click FinishBtn");
        h.Until(() => h.Scene == "MainScene", "MainScene");
        // Finishing stores that head id on the server.
        lock (h.Server.State.Lock) Assert.Equal("photo-picked", h.Server.State.ByPhone("13912345680").HeadID);
    }

    [Fact]
    public void NewVersionTipsOnlyOnTheFirstStart()
    {
        using Harness h = new Harness();
        // The tip shows on a first start, with an empty data folder.
        Assert.True(h.Shown("NewVersionTip/GOButton"));
        h.Do("click GOButton");
        Assert.Null(h.Find("NewVersionTip"));
        h.Start();
        // After it is dismissed, a restart with the same data folder shows it no more.
        Assert.Null(h.Find("NewVersionTip"));
    }
}
