// The rules the scenes rest on: verification-code checks, the date check, the error-code paths.
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own Harness in a using declaration, so the fake server's state and the
/// saved PlayerPrefs belong to that one test and are disposed when it ends.
/// </summary>
public class RuleTests
{
    [Fact]
    public void VerificationCodeChecks()
    {
        using Harness h = new Harness();
        // With CodeExpiry set to 1, the code sent to the phone lapses one second after it is
        // issued. The 1.5 s wait further down goes past that, so even the correct code is then
        // refused as expired.
        h.Server.State.CodeExpiry = 1;
        h.Do("click GOButton");
        h.Do("click RegisterBtn");
        h.Wait(0.5);
        h.Do("click ReadToggle");
        h.Do("type RegPwdInput 654321");
        h.Do("click RegisterNextBtn");
        Assert.Equal("您输入的验证码已过期，请重新获取", h.Tip); // an empty code before any was asked for
        h.Do("type MobileInput 13512345678");
        h.Do("click GetVCodeBtn");
        // The client stores the expiry and the code it received (reply 103) in PlayerPrefs
        // "Expiry" and "VCode". The test waits for that before typing, because the code it types
        // later is read from there.
        h.Until(() => PlayerPrefs.GetInt("Expiry") == 1, "103");
        h.Do("type VCodeInput 12");
        h.Do("click RegisterNextBtn");
        Assert.Equal("请输入正确的验证码", h.Tip);
        h.Wait(1.5);
        h.Do("type VCodeInput " + PlayerPrefs.GetString("VCode"));
        h.Do("click RegisterNextBtn");
        Assert.Equal("您输入的验证码已过期，请重新获取", h.Tip);
        // "show" lists the controls, and "button" followed directly by a newline means the
        // get-code button carries no "disabled" mark, so it is usable again after the code
        // expired.
        Assert.Contains("GetVCodeBtn: button\n", h.Do("show"));

        // a number already registered: the server's code as a tip, and the button back
        h.Do("type MobileInput 13300000001");
        h.Do("click GetVCodeBtn");
        // This phone already belongs to a seeded account, so the server refuses to send a code.
        // The server's numeric error code becomes the tip, and the button is enabled again.
        h.Until(() => h.Tip == "10004", "phone taken");
        Assert.Contains("GetVCodeBtn: button\n", h.Do("show"));
    }

    /// <summary>
    /// The four cases are a leap-year 29 February, a 30 February, the 31st of a 30-day month, and
    /// the last day of the year. A rejected date shows the tip and leaves the birthday year at 0.
    /// </summary>
    [Theory]
    [InlineData("2000", "02", "29", true)]
    [InlineData("2004", "02", "30", false)]
    [InlineData("2004", "04", "31", false)]
    [InlineData("2004", "12", "31", true)]
    public void DateCheck(string year, string month, string day, bool valid)
    {
        using Harness h = new Harness();
        h.ToDataPanel("13612345678");
        h.Do("click SetAgeButton");
        h.Wait(0.5);
        h.Pick("Year", year);
        h.Pick("Month", month);
        h.Pick("Day", day);
        h.Do("click SetAgePanel/EnterButton");
        Assert.Equal(!valid, h.Shown("Tips/TipText"));
        // Worked cases: 2004-04-31 is rejected, so the expected year is 0, while 2004-12-31 is
        // accepted and gives 2004.
        Assert.Equal(valid ? int.Parse(year) : 0, DataManager.player.GetBirthday().Year);
    }

    [Fact]
    public void AutoSignInGivesUpAfterFourTriesAndForgetsTheSavedSignIn()
    {
        using Harness h = new Harness();
        // A saved way 0 together with a mobile and a wrong password makes Start sign in without
        // any click. Every try fails, and after the last one its error code is the tip and all
        // three keys are deleted.
        PlayerPrefs.SetInt("LastLoginWay", 0);
        PlayerPrefs.SetString("Mobile", "13300000001");
        PlayerPrefs.SetString("Password", "wrong1");
        h.Start();
        h.Until(() => h.Tip == "10003", "the last try's error");
        Assert.False(PlayerPrefs.HasKey("LastLoginWay") || PlayerPrefs.HasKey("Mobile") || PlayerPrefs.HasKey("Password"));
        Assert.Null(h.Find("LoadingPanel"));
        Assert.Equal("LoginScene", h.Scene);
    }

    [Fact]
    public void ErrorCodesOfSignInAndForgotPassword()
    {
        using Harness h = new Harness();
        h.Do("click GOButton");
        h.Do("type UsernameInput 13399999999");
        h.Do("type PasswordInput 123456");
        h.Do("click SigninButton");
        h.Until(() => h.Tip == "10002", "no such account");
        Assert.True(ConfigManager.Instance.ErrorDictionary.ContainsKey(10002));

        // This waits out the tip left by the failed sign-in, so the next read of Tip sees only the
        // forgot-password reply.
        h.Wait(2.5);
        h.Do("click ForgotBtn");
        h.Wait(0.5);
        h.Do("type ForgotMobileInput 13399999999");
        h.Do("click ForgotGetVCodeBtn");
        // Asking for a code (302) for an unknown phone gets the same 10002 as signing in with it,
        // and the get-code button comes back enabled.
        h.Until(() => h.Tip == "10002", "302 for an unknown phone");
        Assert.Contains("ForgotGetVCodeBtn: button\n", h.Do("show"));
        h.Do("type ForgotPwdInput 123456");
        h.Do("click ForgotNextBtn");
        Assert.Equal("您输入的验证码已过期，请重新获取", h.Tip); // an empty code when none was given
        // A six-digit wrong code gets a different tip from the one given for an empty code.
        h.Do("type ForgotVCodeInput 000000");
        h.Do("click ForgotNextBtn");
        Assert.Equal("您输入的验证码有误，请重新输入", h.Tip);
    }
}
