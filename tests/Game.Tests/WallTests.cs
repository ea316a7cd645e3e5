// The chat wall, and the rules of its countdown and its end.
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit tests that drive the game client through a Harness against its test Server, checking the
/// chat wall's opening, posts, end countdown, lost connection, opening countdown and byte handling.
/// Each test builds its own Harness, disposes it at the end, and sets any Server options before the
/// wall is opened, since the helpers sign in and connect at once. OpenWall and ToCountdown bring
/// the client to the open input or to the countdown, while Posted and Posts read the flying labels
/// back. Two tests swap the real server for a new one on the same port or a raw listener.
/// </summary>
public class WallTests
{
    static void OpenWall(Harness h)
    {
        h.SignIn();
        h.Do("click ChatWallBtn");
        // The wall counts as open only when the input shows and the "noperson" countdown panel is
        // hidden.
        h.Until(() => h.Shown("InputMenu/MessageValue") && !h.Shown("noperson"), "the wall's input");
    }

    // The wall opening in this many seconds: the countdown shows them.
    static void ToCountdown(Harness h, int delay, string seconds)
    {
        h.Server.WallOpenDelay = delay;
        h.SignIn();
        h.Do("click ChatWallBtn");
        h.Until(() => h.Shown("noperson/Seconds") && h.Get<UILabel>("Seconds").text == seconds, "the countdown");
    }

    // A flying label with this text on the wall.
    static bool Posted(Harness h, string text)
    {
        // Scans the "show" dump line by line: the path prefix picks wall labels, and the suffix
        // must match the whole quoted text.
        return h.Do("show").Split('\n').Any(l => l.StartsWith("UI Root/PreParent/labelpre") && l.EndsWith("(Clone): label \"" + text + "\""));
    }

    // The texts of the flying labels, oldest first
    static string[] Posts(Harness h)
    {
        GameObject p = h.Find("PreParent");
        // Gives an empty array when PreParent is absent; only "(Clone)" children count, taken in
        // transform child order.
        return p == null ? new string[0] : p.transform.Cast<Transform>().Where(t => t.name.EndsWith("(Clone)")).Select(t => t.GetComponent<UILabel>().text).ToArray();
    }

    [Fact]
    public void OpenConnectsAndOpensTheInputWithTheOnlineCount()
    {
        using Harness h = new Harness();
        OpenWall(h);
        Assert.Equal("WallScene", h.Scene);
        // This client is the only one connected, so the count is 1.
        Assert.Contains("UI Root/OnlineNum: label \"1\"", h.Do("show"));
    }

    [Fact]
    public void PostFliesAcrossAndAnEmptyPostSendsNothing()
    {
        using Harness h = new Harness();
        ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        h.Server.Log = log.Enqueue;
        // The movement and removal checks below depend on this speed.
        h.Server.WallSpeed = 2;
        OpenWall(h);
        // Sends with an empty input; the single "posts" log entry at the end shows that this click
        // sent nothing.
        h.Do("click SendMessageButton");
        h.Do("type MessageValue hello wall");
        h.Do("click SendMessageButton");
        h.Until(() => Posted(h, "hello wall"), "the relayed post");
        Assert.Equal("", h.Get<UIInput>("MessageValue").value);
        Transform label = h.Find("PreParent").transform.GetChild(0);
        Assert.NotNull(label.GetComponent<DelteWallChat>());
        float y = label.localPosition.y;
        h.Wait(1);
        Assert.True(label.localPosition.y < y - 200);
        h.Wait(1);
        // Unity's == reports a destroyed object as null, so this passes once the label has been
        // removed.
        Assert.True(label == null);
        Assert.Single(log, l => l.Contains("posts"));
    }

    [Fact]
    public void EndCountsDownThenClosesTheInputAndShowsTxTPanel()
    {
        using Harness h = new Harness();
        h.Server.WallDuration = 1;
        OpenWall(h);
        h.Until(() => h.Find("PreParent/TimekeepingLabel(Clone)") != null, "CMD_end");
        h.Wait(5.5);
        // The label counts down one per second from "10", so 5.5 s after it appears it reads "5".
        Assert.Equal("5", h.Get<UILabel>("TimekeepingLabel(Clone)").text);
        Assert.True(h.Shown("InputMenu/MessageValue"));
        h.Wait(5); // closed once "10" has counted down to "0"
        Assert.True(h.Shown("TxTPanel/TxtLabel"));
        Assert.False(h.Shown("InputMenu/MessageValue") || h.Shown("PreParent"));
        h.Do("click ExitButton");
        h.Until(() => h.Scene == "MainScene", "MainScene");
    }

    [Fact]
    public void LostConnectionRetriesOrGoesBack()
    {
        using Harness h = new Harness();
        OpenWall(h);
        h.Server.Stop();
        h.Until(() => h.Shown("NetClose/label"), "NetClose");
        ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        using Server again = new Server(0, 0, 0, h.Server.WallPort) { Log = log.Enqueue };
        again.Start();
        h.Do("click RightButton");
        // The retry hides the dialog at once, before the new login is seen.
        Assert.False(h.Shown("NetClose/label"));
        h.Until(() => log.Any(l => l.Contains("logged in")), "the login on the new connection");
        h.Do("type MessageValue back again");
        h.Do("click SendMessageButton");
        h.Until(() => Posted(h, "back again"), "a post through the new connection");

        again.Stop();
        h.Until(() => h.Shown("NetClose/label"), "NetClose again");
        // LeftButton gives up and returns to the main scene instead of retrying.
        h.Do("click LeftButton");
        h.Until(() => h.Scene == "MainScene", "MainScene");
    }

    [Fact]
    public void WallCountdownOpensTheInputOnlyWhenItRunsOut()
    {
        using Harness h = new Harness();
        ToCountdown(h, 3, "3");
        UILabel[] clock = { h.Get<UILabel>("Hours"), h.Get<UILabel>("Minutes") };
        Assert.Equal(new[] { "0", "0" }, clock.Select(l => l.text));
        h.Wait(2);
        // With a 3 s delay, 2 s later the seconds read "01", two digits, while the input stays
        // closed.
        Assert.Equal("01", h.Get<UILabel>("Seconds").text);
        Assert.False(h.Shown("InputMenu/MessageValue"));
        h.Wait(1);
        Assert.True(h.Shown("InputMenu/MessageValue"));
        Assert.False(h.Shown("noperson"));

        // The countdown is over: no negative hours or minutes, and the input is not opened again a minute on.
        Transform menu = h.Find("InputMenu").transform;
        h.Wait(0.5);
        // 3000 steps of 0.02 s sample the menu every 20 ms for 60 s.
        for (int i = 0; i < 3000; i++)
        {
            h.Wait(0.02);
            Assert.Equal(0f, menu.localPosition.y);
        }
        Assert.Equal(new[] { "0", "0" }, clock.Select(l => l.text));
    }

    [Fact]
    public void WallCountdownCarriesAnHourOverIntoTheMinutes()
    {
        using Harness h = new Harness();
        ToCountdown(h, 3601, "1");
        string Clock() { return string.Join(":", new[] { "Hours", "Minutes", "Seconds" }.Select(n => h.Get<UILabel>(n).text)); }
        // 3601 s splits as 1 h, 0 min, 1 s.
        Assert.Equal("1:0:1", Clock());
        h.Wait(1.5);
        // Once the seconds run out, the hour is carried into 59 minutes with "00" seconds, and a
        // second later the seconds roll to "59".
        Assert.Equal("0:59:00", Clock());
        h.Wait(1);
        Assert.Equal("0:59:59", Clock());
    }

    [Fact]
    public void TheSamePostTwiceBeforeAFrameFliesTwice()
    {
        using Harness h = new Harness();
        OpenWall(h);
        for (int i = 0; i < 2; i++)
        {
            h.Do("type MessageValue 再来");
            h.Do("click SendMessageButton");
            Thread.Sleep(200); // one post a read
        }
        Thread.Sleep(1500); // both relayed (the server keeps the same text 1.2 s apart) before a frame takes the first
        h.Until(() => Posts(h).Length == 2, "two flying labels");
        // Identical texts give two labels, not one.
        Assert.Equal(new[] { "再来", "再来" }, Posts(h));
        Assert.False(h.Shown("NetClose/label"));
    }

    [Fact]
    public void AnUnresolvableHostShowsTheLostConnection()
    {
        using Harness h = new Harness();
        // The .invalid top-level domain is reserved and does not resolve, so the connection fails
        // before any login.
        ChatWallController.m_ServerHost = "nohost.invalid";
        h.SignIn();
        h.Do("click ChatWallBtn");
        h.Until(() => h.Shown("NetClose/label"), "NetClose");
    }

    [Fact]
    public void APostSplitAcrossTwoReadsKeepsItsCharacters()
    {
        using Harness h = new Harness();
        // Port 0 lets the OS pick a free port, which the client is then pointed at.
        TcpListener fake = new TcpListener(IPAddress.Loopback, 0);
        fake.Start();
        ChatWallController.m_ServerPort = ((IPEndPoint)fake.LocalEndpoint).Port;
        h.SignIn();
        h.Do("click ChatWallBtn");
        h.Until(() => fake.Pending(), "the wall's connection");
        using Socket c = fake.AcceptSocket();
        // Only this one connection is accepted.
        fake.Stop();
        // Four bytes go out before the client's login is read.
        c.Send(Encoding.UTF8.GetBytes("1234"));
        c.Receive(new byte[64]); // the login
        byte[] post = Encoding.UTF8.GetBytes("你好");
        // "你好" is 6 UTF-8 bytes, 3 per character, so cutting at 4 splits the second character
        // after its first byte; the 100 ms sleeps make each piece its own read, and the client
        // must join bytes across reads before decoding.
        foreach (byte[] b in new[] { Encoding.UTF8.GetBytes("CMD_remind:0,1,20"), post[..4], post[4..] })
        {
            Thread.Sleep(100);
            c.Send(b);
        }
        // Waits for at least two characters, then checks the exact text, so a broken character
        // shows as a mismatch.
        h.Until(() => string.Concat(Posts(h)).Length >= 2, "the post");
        Assert.Equal("你好", string.Concat(Posts(h)));
    }
}
