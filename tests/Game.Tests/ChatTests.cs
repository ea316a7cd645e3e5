// ChatScene (private chat), and the rules it rests on: the chat store across a restart, the action list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;
using static CardSteps;

public class ChatTests
{
    // The chat with 小红 (10002), opened from her card.
    static void ToChat(Harness h)
    {
        // The first Hot card is 小红 (10002), so the chat opens with her.
        ToCards(h);
        SayHi(h);
    }

    static void SayHi(Harness h)
    {
        h.Wait(0.1);
        h.Do("click SayHiBtn");
        // The scene name changes before its objects exist, so NameLabel is awaited too, then a few
        // frames more.
        h.Until(() => h.Scene == "ChatScene" && h.Find("NameLabel") != null, "ChatScene");
        h.Wait(0.2);
    }

    // The bubbles in order, "> " for mine (right), "< " for the other's (left).
    static string[] Bubbles(Harness h)
    {
        // bLeft marks the other player's bubble, and the order is the order of ChatPanel's
        // children.
        return Children<ChatItemView>(h, "ChatPanel").Select(v => (v.bLeft ? "< " : "> ") + v.ContentLabel.text).ToArray();
    }

    static void Send(Harness h, string text)
    {
        h.Do("type MessageLabel " + text);
        h.Do("click SendButton");
        // Waits until the server has stored the message, not only until a bubble shows.
        h.Until(() => Chats(h).Any(c => c.Content == text), "208");
    }

    static GameServer.ChatItem[] Chats(Harness h)
    {
        // Copies the list under the lock, so callers read a snapshot while server threads keep
        // adding.
        lock (h.Server.State.Lock) return h.Server.State.Chats.ToArray();
    }

    // 小红 writes to 小明 as her client does: 208, then the server's push (what her 1003 makes it send).
    static void FromXiaoHong(Harness h, string text, int action = 0)
    {
        // Until 10001 is on the push channel, a push would reach no client.
        h.Until(() => h.Server.PushOnline().Contains(10001), "push login");
        // The content is percent-escaped, so quotes or non-ASCII text cannot break the hand-built
        // JSON, and the JSON travels in the form field "data".
        string json = "{\"RequestID\":208,\"FromID\":10002,\"ToID\":10001,\"Content\":\"" + Uri.EscapeDataString(text) +
            "\",\"ActionID\":" + action + ",\"GiftID\":0,\"HeadID\":\"\",\"Name\":\"小红\"}";
        using HttpClient http = new HttpClient();
        // Blocks on the reply; a non-success status throws here and fails the test.
        http.PostAsync("http://127.0.0.1:" + h.Server.HttpPort + "/", new FormUrlEncodedContent(new Dictionary<string, string> { ["data"] = json }))
            .Result.EnsureSuccessStatusCode();
        // Then tells 小明's client over the push channel, as the server would after her 1003.
        h.Server.PushTo(10001);
    }

    [Fact]
    public void SendShowsARightBubbleAndTheServerKeepsItForTheReceiver()
    {
        using Harness h = new Harness();
        List<string> log = new List<string>();
        // Hooked in before ToChat so every line is caught; the list is locked because the server
        // logs from its own threads.
        h.Server.Log = l => { lock (log) log.Add(l); };
        ToChat(h);
        // With an empty input nothing is sent: after half a second there is no bubble and no
        // stored chat.
        h.Do("click SendButton");
        h.Wait(0.5);
        Assert.Empty(Bubbles(h));
        Assert.Empty(Chats(h));

        Send(h, "hello");
        Assert.Equal(new[] { "> hello" }, Bubbles(h));
        // The bubble's time is a 24-hour hour and minute, such as 09:41.
        Assert.Matches("^[0-2][0-9]:[0-5][0-9]$", h.Get<UILabel>("ChatPanel/0/TimeLabel").text);
        Assert.Equal("", h.Get<UIInput>("MessageLabel").value);
        GameServer.ChatItem c = Chats(h).Single();
        // Fetched stays false until 小红's client fetches it.
        Assert.Equal((10001, 10002, false), (c.FromID, c.ToID, c.Fetched));
        // The server pushes 1003 toward 10002, but on 0 connections, since no client of hers is
        // connected.
        h.Until(() => { lock (log) return log.Contains("PUSH 1003 player 10001 to [10002] -> 2005 on 0 connection(s)"); }, "1003");
    }

    [Fact]
    public void AMessagePushedWhileTheChatIsOpenShowsAsALeftBubble()
    {
        using Harness h = new Harness();
        ToChat(h);
        FromXiaoHong(h, "你好");
        // The push makes the client fetch (209); the bubble appears, the server marks the chat
        // fetched, and NewNum stays 0 because the chat is open.
        h.Until(() => Bubbles(h).Length == 1, "2005 -> 209");
        Assert.Equal(new[] { "< 你好" }, Bubbles(h));
        Assert.True(Chats(h).Single().Fetched);
        Assert.Equal(0, AppController.Instance.ChatMessageInfos[10002].NewNum);
    }

    [Fact]
    public void ReopeningTheChatShowsTheEarlierMessages()
    {
        using Harness h = new Harness();
        ToChat(h);
        Send(h, "hello");
        h.Do("click BackButton");
        // Back lands on the cards again, and SayHi reopens the same chat, whose earlier message
        // reloads from the chat store.
        h.Until(() => h.Scene == "UserListScene" && h.Find("SayHiBtn") != null, "UserListScene");
        SayHi(h);
        Assert.Equal(new[] { "> hello" }, Bubbles(h));
    }

    [Fact]
    public void AnActionSendsAChatLineWithItsIdAndRunsItsAnimation()
    {
        using Harness h = new Harness();
        ToChat(h);
        // The ChatController sits on the main camera and holds both player models.
        ChatController chat = Camera.main.GetComponent<ChatController>();
        Vector3 home = chat.MyModel.transform.position;
        h.Do("click ExpressionButton");
        h.Wait(0.5);
        // Opening the panel brings it to y 0; after an action it is back at -500.
        Assert.Equal(0f, h.Find("ExpressionPanel").transform.position.y);
        // Child 2 is 送花, the second behaviour in the action list.
        h.Do("click BehaviorParent/2");
        Assert.EndsWith("送花之术!", Bubbles(h).Single());
        Assert.NotNull(h.Find("ChatPanel/2"));
        Assert.Equal((2, true), (chat.MyModel.ActionID, chat.MyModel.isMe));
        h.Wait(0.5);
        // Half a second in, the two models stand about 0.3 apart, mine at +0.15 and the partner at
        // -0.15; two seconds later mine is back where it started.
        Assert.True(Vector3.Distance(new Vector3(0.15f, 0, 0), chat.MyModel.transform.position) < 0.01f);
        Assert.True(Vector3.Distance(new Vector3(-0.15f, 0, 0), chat.PVPModel.transform.position) < 0.01f);
        Assert.Equal(-500f, h.Find("ExpressionPanel").transform.position.y);
        h.Until(() => Chats(h).Length == 1, "208");
        // The stored chat carries ActionID 2.
        Assert.Equal(2, Chats(h)[0].ActionID);
        h.Wait(2);
        Assert.True(Vector3.Distance(home, chat.MyModel.transform.position) < 0.01f);
    }

    [Fact]
    public void AReceivedActionMovesThePartnerToTheActorsPlaceAndTheNextOwnActionStillMovesMine()
    {
        using Harness h = new Harness();
        ToChat(h);
        PlayerAnimCtrl me = Camera.main.GetComponent<ChatController>().MyModel;
        // 小红 sends action 2 with its line, as her client would.
        FromXiaoHong(h, "吃我一招送花之术!", 2);
        h.Until(() => Bubbles(h).Length == 1, "2005 -> 209");
        h.Wait(1);
        // For her action my model stands at -0.15, the place the partner's model takes during my
        // own action.
        Assert.True(Vector3.Distance(new Vector3(-0.15f, 0, 0), me.transform.position) < 0.01f);
        // Five seconds let her action run out before mine; mine then moves my model to +0.15
        // again.
        h.Wait(5);
        h.Do("click ExpressionButton");
        h.Wait(0.5);
        h.Do("click BehaviorParent/2");
        h.Wait(1);
        Assert.True(Vector3.Distance(new Vector3(0.15f, 0, 0), me.transform.position) < 0.01f);
    }

    [Fact]
    public void OptionsFollowBlacklistAndReport()
    {
        using Harness h = new Harness();
        ToChat(h);
        h.Do("click MessageButton");
        h.Wait(0.3);
        Assert.Equal(("取消关注", "加入黑名单"), (h.Get<UILabel>("ADDButton/Label").text, h.Get<UILabel>("BlackButton/Label").text));
        h.Do("click ADDButton");
        // Each option waits for the server's 207 reply, shown as a tip, before its label is read.
        h.Until(() => h.Tip == "以后再也不关注她了！", "207 unfollow");
        Assert.Equal("关注", h.Get<UILabel>("ADDButton/Label").text);
        h.Do("click ADDButton");
        h.Until(() => h.Tip == "已经关注她了呦 , 偷偷告诉你这货早就关注你的一举一动了呢", "207 follow");
        Assert.Equal("取消关注", h.Get<UILabel>("ADDButton/Label").text);
        h.Do("click BlackButton");
        h.Until(() => h.Tip == "拉黑她了！ 从今以后形同陌路", "207 blacklist");
        // Blacklisting also drops the follow, so the follow button reads 关注 again.
        Assert.Equal(("关注", "从黑名单中释放"), (h.Get<UILabel>("ADDButton/Label").text, h.Get<UILabel>("BlackButton/Label").text));
        lock (h.Server.State.Lock) Assert.Contains(10002, h.Server.State.Get(10001).Blacks);

        h.Do("click ReportButton");
        h.Wait(0.3);
        Assert.True(h.Shown("ReportPanel/Report0"));
        Assert.Null(h.Find("MessagePanel"));
        // The report panel opens with 10002 as the player to report, replacing the options panel.
        Assert.Equal(10002, h.Find("ReportPanel").GetComponent<SelectReport>().ReportID);
    }

    [Fact]
    public void BackFromAChatOpenedOnASearchResultGoesBackToThatCard()
    {
        using Harness h = new Harness();
        ToCards(h);
        h.Do("click SearchBtn");
        h.Do("type SearchInput 小雪");
        // ConfirmBtn searches the exact name, so the card of 小雪 opens without suggestions.
        h.Do("click ConfirmBtn");
        h.Until(() => Shown(h) == "小雪", "111 exact");
        SayHi(h);
        Assert.Equal("小雪", h.Get<UILabel>("NameLabel").text);
        h.Do("click BackButton");
        h.Until(() => h.Scene == "UserListScene" && h.Find("TitleLabel") != null, "UserListScene");
        h.Wait(0.1);
        // Back from the chat returns to that search card under the 搜索 title, not to the first Hot
        // card.
        Assert.Equal(("搜索", "小雪"), (h.Get<UILabel>("TitleLabel").text, Shown(h)));
    }

    [Fact]
    public void ChatStoreSurvivesARestart()
    {
        using Harness h = new Harness();
        ToChat(h);
        Send(h, "hello");
        FromXiaoHong(h, "你好");
        h.Until(() => Bubbles(h).Length == 2, "2005 -> 209");

        // Start resets the engine and keeps only the data folder, so the app signs in by itself
        // and both bubbles reload in the order they were exchanged.
        h.Start();
        h.Until(() => h.Scene == "MainScene" && h.Find("Goldtex") != null, "auto sign-in");
        h.Do("click FindBtn");
        h.Until(() => h.Scene == "UserListScene" && h.Find("SayHiBtn") != null, "cards");
        SayHi(h);
        Assert.Equal(new[] { "> hello", "< 你好" }, Bubbles(h));
        // The summary for 10002 holds her name and the latest message, 你好.
        AppController.Instance.ReadChatMessage();
        Assert.Equal(("小红", "你好"), (AppController.Instance.ChatMessageInfos[10002].Name, AppController.Instance.ChatMessageInfos[10002].Content));
    }

    [Fact]
    public void ActionPanelListsTheBehavioursAndCoolsDownAfterOne()
    {
        using Harness h = new Harness();
        ToChat(h);
        BehaviorPrefab[] items = Children<BehaviorPrefab>(h, "BehaviorParent");
        Assert.Equal(new[] { "拥抱", "送花", "拍头", "飞踢" }, items.Select(i => i.Name.text));
        Assert.Equal(new[] { "BH001", "BH002", "BH003", "BH004" }, items.Select(i => i.Icon.spriteName));
        // The GameObject names 1 to 4 are what click paths such as BehaviorParent/2 use.
        Assert.Equal(new[] { "1", "2", "3", "4" }, items.Select(i => i.name));
        h.Do("click BehaviorParent/1");
        h.Wait(1);
        // One action starts the cooldown circle on every item, not only on the clicked one.
        Assert.All(items, i => Assert.True(i.CDCircle.gameObject.activeSelf && i.CDCircle.fillAmount < 1));
        h.Do("click ExpressionButton");
        h.Wait(0.5);
        h.Do("click BehaviorParent/2"); // still cooling down: nothing is sent
        h.Wait(0.5);
        Assert.Single(Bubbles(h));
        // About two seconds after the first click, every circle has emptied to between 0.6 and
        // 0.75.
        Assert.All(items, i => Assert.InRange(i.CDCircle.fillAmount, 0.6f, 0.75f));
        h.Wait(4.5);
        // 6.5 seconds after the first click, every circle is hidden again.
        Assert.All(items, i => Assert.False(i.CDCircle.gameObject.activeSelf));
    }

    [Fact]
    public void SendWhileThePushChannelIsDownRunsNoNullSocket()
    {
        using Harness h = new Harness();
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        // Binding port 0 yields a free port; stopping the listener leaves nothing there, so
        // TCPManager's push connection is refused.
        TCPManager.m_ServerPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        ToChat(h);
        StringWriter errors = new StringWriter();
        TextWriter stderr = Console.Error;
        Console.SetError(errors);
        // The error stream is swapped for a buffer, and the finally block restores it even if Send
        // fails.
        try
        {
            Send(h, "hello");
            // Real time for background socket work, then a frame so anything it queued runs.
            Thread.Sleep(500);
            h.Wait(0.1);
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.DoesNotContain("NullReferenceException", errors.ToString());
    }
}
