// SystemScene; and the rules it rests on (what a log-out removes and keeps, the account panel's bound marks).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test starts its own Harness, so PlayerPrefs, chat files and server state do not carry over
/// between tests.
/// </summary>
public class SystemTests
{
    static void ToSystem(Harness h)
    {
        h.Do("click OptionBtn");
        // The account panel's back button must be hidden, which means no sub-panel is open on top
        // of the main panel.
        h.Until(() => h.Scene == "SystemScene" && h.Shown("MainPanel/Account") && !h.Shown("AccountPanel/BackButton"), "SystemScene");
    }

    static void Open(Harness h, string button)
    {
        h.Do("click " + button);
        h.Wait(0.5);
    }

    static string Text(Harness h, string name) { return h.Get<UILabel>(name).text; }

    /// <summary>
    /// Reads NGUI's isEnabled, the state that "show" reports as "disabled".
    /// </summary>
    static bool Enabled(Harness h, string name) { return h.Get<UIButton>(name).isEnabled; }

    [Fact]
    public void PanelsOpenAndBackReturns()
    {
        using Harness h = new Harness();
        h.SignIn();
        ToSystem(h);
        // Each pair is a main-panel button and the back button of the panel it opens.
        foreach (var (button, back) in new[] { ("Account", "AccountPanel/BackButton"), ("NewMessage", "NewMessagePanel/BackButton"),
            ("Help", "HelpPanel/HelpBackBtn"), ("About", "AboutPanel/BackButton") })
        {
            Open(h, button);
            Assert.False(h.Shown("MainPanel/Account"));
            Assert.True(h.Shown(back));
            // About opens a further page from ServiceAgreementBtn, and that page has its own back
            // button.
            if (button == "About")
            {
                Open(h, "ServiceAgreementBtn");
                Assert.True(h.Shown("AboutTalvoTo/Version"));
                Open(h, "AboutTalvoTo/BackButton");
                Assert.False(h.Shown("AboutTalvoTo/Version"));
            }
            Open(h, back);
            Assert.True(h.Shown("MainPanel/Account"));
        }
        h.Do("click BackButton");
        h.Until(() => h.Scene == "MainScene", "MainScene");
    }

    [Fact]
    public void BindAPhoneWithItsMistakes()
    {
        using Harness h = new Harness();
        // Account 10004 gets no phone and a QQ id, so QQBtn signs it in (602) as an account with
        // no phone bound.
        lock (h.Server.State.Lock)
        {
            Account a = h.Server.State.Get(10004);
            (a.Phone, a.QQ) = ("", "qq-openid-1");
        }
        h.Do("click GOButton");
        h.Do("click QQBtn");
        h.Until(() => h.Scene == "MainScene", "602 then MainScene");
        ToSystem(h);
        Open(h, "Account");
        Assert.Equal("未绑定", Text(h, "PhoneLabel"));
        Open(h, "Phone");

        // no code asked for yet: an empty code is no code
        h.Do("type SetPassword 888888");
        h.Do("click NextBtn");
        Assert.Equal("您输入的验证码已过期，请重新获取", h.Tip);
        // Ten digits leave GetVCodeBtn disabled. Eleven digits starting with 123 enable it, but
        // the click is refused with a tip, so the click checks more than the length.
        h.Do("type PhoneNumInput 1351234567");
        Assert.False(Enabled(h, "GetVCodeBtn"));
        h.Do("type PhoneNumInput 12312345678");
        h.Do("click GetVCodeBtn");
        Assert.Equal("请正确填写手机号", h.Tip);
        h.Do("type PhoneNumInput 13512345678");
        h.Do("click GetVCodeBtn");
        // After 603 the server holds a code for the phone, and the button label switches to its
        // resend text.
        h.Until(() => h.HasCode("13512345678") && Text(h, "GetVCodeBtn/Label").StartsWith("重新获取"), "603");
        // Adding 1 modulo 1000000 always gives a different number. For example, 999999 becomes 0.
        h.Do("type VcodeInput " + (h.Code("13512345678") + 1) % 1000000);
        h.Do("type SetPassword 888888");
        h.Do("click NextBtn");
        Assert.Equal("您输入的验证码有误，请重新输入", h.Tip);
        h.Do("type VcodeInput " + h.Code("13512345678"));
        // The code is right this time, but a five-character password is refused before anything is
        // sent.
        h.Do("type SetPassword 88888");
        h.Do("click NextBtn");
        Assert.Equal("密码过短，请输入至少6位的密码", h.Tip);
        h.Do("type SetPassword 888888");
        h.Do("click NextBtn");
        h.Until(() => h.Shown("BindSucessPanel/InfoLabel"), "604");
        Assert.Equal("您的手机号13512345678", Text(h, "InfoLabel"));

        Open(h, "FinishBtn");
        Assert.Equal("已绑定", Text(h, "PhoneLabel"));
        Assert.False(Enabled(h, "AccountPanel/Phone"));
        // The server now holds the phone and the password that were set.
        lock (h.Server.State.Lock) Assert.Equal(("13512345678", "888888"), (h.Server.State.Get(10004).Phone, h.Server.State.Get(10004).Password));
    }

    [Fact]
    public void BindQQ()
    {
        using Harness h = new Harness();
        h.SignIn();
        ToSystem(h);
        Open(h, "Account");
        h.Do("click QQ");
        // Binding QQ (605) asks for no code and goes straight to the success panel.
        h.Until(() => h.Shown("BindSucessPanel/InfoLabel"), "605");
        Assert.Equal("您的QQ号", Text(h, "InfoLabel"));
        Open(h, "FinishBtn");
        Assert.Equal("已绑定", Text(h, "QQLabel"));
        Assert.False(Enabled(h, "AccountPanel/QQ"));
        // The harness's QQ login gives qq-openid-1, the same id used when signing in by QQ.
        lock (h.Server.State.Lock) Assert.Equal("qq-openid-1", h.Server.State.Get(10001).QQ);
    }

    [Fact]
    public void NoticeSwitchesAreRememberedAcrossAStart()
    {
        using Harness h = new Harness();
        h.SignIn();
        ToSystem(h);
        Open(h, "NewMessage");
        // By default Voice is on and Shake is off. After one toggle each, they are stored as 2 and
        // 1.
        Assert.Equal(("UIPublic_SliderOn_BG", "UIPublic_SliderOff_BG"), (h.Get<UISprite>("VoiceSprite").spriteName, h.Get<UISprite>("ShakeSprite").spriteName));
        Open(h, "VoiceBtn");
        Open(h, "ShakeBtn");
        Assert.Equal(("UIPublic_SliderOff_BG", "UIPublic_SliderOn_BG"), (h.Get<UISprite>("VoiceSprite").spriteName, h.Get<UISprite>("ShakeSprite").spriteName));
        Assert.Equal((2, 1), (PlayerPrefs.GetInt("Voice"), PlayerPrefs.GetInt("Shake")));

        // The restart signs in automatically, and the switches are read back from PlayerPrefs.
        h.Start();
        h.Until(() => h.Scene == "MainScene" && h.Find("OptionBtn") != null, "auto sign-in");
        ToSystem(h);
        Open(h, "NewMessage");
        Assert.Equal(("UIPublic_SliderOff_BG", "UIPublic_SliderOn_BG"), (h.Get<UISprite>("VoiceSprite").spriteName, h.Get<UISprite>("ShakeSprite").spriteName));
    }

    [Fact]
    public void FeedbackAndItsEmptyText()
    {
        using Harness h = new Harness();
        h.SignIn();
        ToSystem(h);
        Open(h, "Help");
        // An empty submit gives no tip and leaves the help panel open.
        Open(h, "SubmitBtn");
        Assert.Null(h.Tip);
        Assert.True(h.Shown("HelpPanel/SubmitBtn"));

        h.Do("type Input 很好玩");
        Open(h, "SubmitBtn");
        Assert.Equal("提交成功！", h.Tip);
        Assert.True(h.Shown("MainPanel/Account"));
        // The feedback (301) reaches the server after the tip, so the test waits for it.
        h.Until(() => { lock (h.Server.State.Lock) return h.Server.State.Feedbacks.Count > 0; }, "301");
        lock (h.Server.State.Lock) Assert.Equal("很好玩", h.Server.State.Feedbacks.Single().Text);
    }

    [Fact]
    public void ReportTheApp()
    {
        using Harness h = new Harness();
        h.SignIn();
        ToSystem(h);
        Open(h, "About");
        Open(h, "ReportBtn");
        h.Do("click Report2");
        Assert.Equal("确认举报该软件吗？", Text(h, "ConfirmBox/NoticeLabel"));
        h.Do("click ConfirmBox/EnterButton");
        h.Until(() => h.Shown("ReportSucessPanel/FinishBtn") && !h.Shown("ReportPanel/Report2"), "501");
        lock (h.Server.State.Lock)
        {
            Report r = h.Server.State.Reports.Single();
            // Report2 gives reason 2. The app report is stored with type 3 and ID 0.
            Assert.Equal((3, 0, 2), (r.ReportType, r.ReportID, r.ReportReason));
        }
        Open(h, "ReportSucessPanel/FinishBtn");
        Assert.True(h.Shown("AboutPanel/ReportBtn"));
    }

    [Fact]
    public void ClearChatHistory()
    {
        using Harness h = new Harness();
        h.SignIn();
        h.Until(() => h.Server.PushOnline().Contains(10001), "push handshake");
        lock (h.Server.State.Lock)
            h.Server.State.Chats.Add(new ChatItem { FromID = 10002, ToID = 10001, Content = "hello", Name = "小红", HeadID = "", SendTime = "2024-01-01 10:00:00" });
        h.Server.PushTo(10001);
        // Chat history is kept in two files named with the player's ID, and they exist once the
        // pushed chat has been fetched.
        string[] files = { h.Data + "/ChatMessage10001.txt", h.Data + "/ChatXML10001.txt" };
        h.Until(() => files.All(File.Exists), "chat files");

        ToSystem(h);
        h.Do("click DeleteMessageButton");
        Assert.Equal("是否清除所有聊天记录？", Text(h, "ConfirmBox/NoticeLabel"));
        h.Do("click ConfirmBox/EnterButton");
        // Confirming deletes both files and the in-memory chat list, and closes the confirm box.
        Assert.DoesNotContain(files, File.Exists);
        Assert.False(h.Shown("ConfirmBox/EnterButton"));
        Assert.Null(AppController.Instance.CheckChatList(10001, 10002));
        h.Do("click BackButton");
        h.Until(() => h.Scene == "MainScene" && h.Find("MessageBtn") != null, "MainScene");
        h.Do("click MessageBtn");
        // The message list is only checked after its loading indicator is gone, so an empty list
        // really means no chats.
        h.Until(() => h.Scene == "MessageScene" && h.Get<UILabel>("NickNameLabel")?.text == "小明" && h.Find("LittleLoad") == null, "MessageScene");
        Assert.Null(h.Find("MessagePrefab(Clone)"));
    }

    [Fact]
    public void LogOutThenSignInRightAfter()
    {
        using Harness h = new Harness();
        h.SignIn();
        h.Until(() => h.Server.PushOnline().Contains(10001), "push handshake");
        ToSystem(h);
        h.Do("click ExitButton");
        Assert.Equal("是否退出当前账号？", Text(h, "ConfirmBox/NoticeLabel"));
        h.Do("click ConfirmBox/EnterButton");
        h.Until(() => h.Scene == "LoginScene" && h.Find("SigninButton") != null, "LoginScene");
        Assert.False(PlayerPrefs.HasKey("LastLoginWay") || PlayerPrefs.HasKey("Mobile") || PlayerPrefs.HasKey("Password"));
        h.Until(() => !h.Server.PushOnline().Contains(10001), "push closed");

        // signed in again within the old push thread's 2 s, then out again: no second push thread left to fail
        StringWriter errors = new StringWriter();
        // Standard error is captured so a NullReferenceException from a leftover push thread shows
        // up in the final assert.
        TextWriter stderr = Console.Error;
        Console.SetError(errors);
        // 1.2 s after the log-out, the second sign-in falls inside the old thread's 2 s.
        h.Wait(1.2);
        h.SignIn("13300000002");
        h.Until(() => h.Server.PushOnline().Contains(10002), "push handshake");
        Thread.Sleep(2500); // the old push thread's 2 s pass
        // Only the new player is online, so the old thread did not bring player 10001 back.
        Assert.Equal(new[] { 10002 }, h.Server.PushOnline());
        ToSystem(h);
        h.Do("click ExitButton");
        h.Do("click ConfirmBox/EnterButton");
        h.Until(() => h.Scene == "LoginScene" && h.Server.PushOnline().Length == 0, "second log-out");
        // Waits out the 2 s again after the second log-out before standard error is restored.
        Thread.Sleep(2500);
        Console.SetError(stderr);
        Assert.DoesNotContain("NullReferenceException", errors.ToString());
    }

    [Fact]
    public void LogOutRemovesTheSavedSignInAndKeepsSettingsAndChats()
    {
        using Harness h = new Harness();
        h.SignIn();
        // The QQ and WeChat keys are set so the test can check that log-out removes them as well.
        PlayerPrefs.SetString("QQ", "qq-openid-1");
        PlayerPrefs.SetString("WeChat", "wechat-openid-1");
        AppController.Instance.AddChat(10002, 10001, "小红", "hello", "", 0, 0, true, 0);
        ToSystem(h);
        h.Do("click ExitButton");
        h.Do("click ConfirmBox/EnterButton");
        h.Until(() => h.Scene == "LoginScene", "LoginScene");

        // Sign-in keys are removed, while Voice, Shake, the key "1" and the chat file are kept.
        Assert.DoesNotContain(new[] { "LastLoginWay", "Mobile", "Password", "QQ", "WeChat" }, PlayerPrefs.HasKey);
        Assert.All(new[] { "Voice", "Shake", "1" }, k => Assert.True(PlayerPrefs.HasKey(k)));
        Assert.True(File.Exists(h.Data + "/ChatXML10001.txt"));
        h.Start();
        // With no saved sign-in, a restart stays on the login panel and shows no new-version tip.
        h.Wait(2);
        Assert.Equal("LoginScene", h.Scene);
        Assert.True(h.Shown("LoginPanel/SigninButton"));
        Assert.Null(h.Find("NewVersionTip"));
    }

    [Fact]
    public void AccountPanelMarksWhatTheSignInSaysIsBound()
    {
        using Harness h = new Harness();
        // Setting a WeChat id on the server makes the sign-in reply report WeChat as bound, while
        // QQ stays unbound.
        lock (h.Server.State.Lock) h.Server.State.Get(10001).WeChat = "wechat-openid-9";
        h.SignIn();
        ToSystem(h);
        Open(h, "Account");
        Assert.Equal(("已绑定", "未绑定", "已绑定"), (Text(h, "PhoneLabel"), Text(h, "QQLabel"), Text(h, "WeChatLabel")));
        Assert.Equal((false, true, false), (Enabled(h, "AccountPanel/Phone"), Enabled(h, "AccountPanel/QQ"), Enabled(h, "AccountPanel/WeChat")));
        // A bound phone is shown in BindedPhone, and the bound rows' buttons are disabled.
        Assert.True(h.Shown("BindedPhoneBG/BindedPhone"));
        Assert.Equal("13300000001", Text(h, "BindedPhone"));
    }
}
