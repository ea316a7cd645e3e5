// MessageScene (conversations and contacts), and the rules it rests on: the order by time, unread counts.
using System;
using System.Collections.Concurrent;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using static CardSteps;

public class MessageTests
{
    /// <summary>
    /// Opens MessageScene and waits until the own nickname is shown and the row spinner is gone, so
    /// the rows are complete.
    /// </summary>
    static void ToMessages(Harness h, string button = "MessageBtn")
    {
        h.Do("click " + button);
        h.Until(() => h.Scene == "MessageScene" && h.Get<UILabel>("NickNameLabel")?.text == "小明", "MessageScene");
        h.Until(() => h.Find("LittleLoad") == null, "the rows");
    }

    // A message to 小明 (10001) from another player, or from the system (0), as the server keeps and pushes it.
    static void Say(Harness h, int from, string name, string text, int type = 0)
    {
        // A push sent before 10001's push connection is online would not reach the client, so this
        // waits for that first.
        h.Until(() => h.Server.PushOnline().Contains(10001), "push login");
        lock (h.Server.State.Lock)
            h.Server.State.Chats.Add(new ChatItem { FromID = from, ToID = 10001, Content = Uri.EscapeDataString(text), Name = name, HeadID = "", SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Type = type });
        // Pushes command 2006 for system messages (sender 0) and 2005 for player messages.
        h.Server.PushTo(10001, from == 0 ? 2006 : 2005);
    }

    /// <summary>
    /// Says the message, then waits until the client has stored it under its sender, before any
    /// scene is opened.
    /// </summary>
    static void Stored(Harness h, int from, string name, string text)
    {
        Say(h, from, name, text);
        h.Until(() => AppController.Instance.ChatMessageInfos.TryGetValue(from, out MessageInfo m) && m.Content == text, "209");
    }

    // The conversation rows from the top: "name: text (unread)".
    static string[] Rows(Harness h)
    {
        // Rows are sorted by height, highest first, so the array reads top to bottom; the unread
        // count is appended only while its label is active.
        return Children<MessageView>(h, "MessageParent").OrderByDescending(v => v.transform.localPosition.y)
            .Select(v => v.NameLabel.text + ": " + v.ContentLabel.text + (v.UnreadLabel.gameObject.activeSelf ? " (" + v.UnreadLabel.text + ")" : "")).ToArray();
    }

    static MessageView Row(Harness h, string name)
    {
        // Single throws when no row, or more than one row, has that name.
        return Children<MessageView>(h, "MessageParent").Single(v => v.NameLabel.text == name);
    }

    [Fact]
    public void RowsOpenTheirChatAndANewMessagePutsItsRowOnTop()
    {
        using Harness h = new Harness();
        h.SignIn();
        Stored(h, 10003, "阿杰", "在吗");
        ToMessages(h);
        // One stored message gives an unread count of 1, and the time label uses the full
        // date-time format.
        Assert.Equal(new[] { "阿杰: 在吗 (1)" }, Rows(h));
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", Row(h, "阿杰").TimeLabel.text);

        Say(h, 10002, "小红", "你好");
        // A message that arrives while the scene is open adds a row above the older one.
        h.Until(() => Rows(h).Length == 2 && h.Find("LittleLoad") == null, "the new row");
        Assert.Equal(new[] { "小红: 你好 (1)", "阿杰: 在吗 (1)" }, Rows(h));

        NGUIHost.Click(Row(h, "小红").gameObject);
        h.Until(() => h.Scene == "ChatScene" && h.Find("NameLabel") != null, "205 -> ChatScene");
        h.Wait(0.2);
        Assert.Equal("小红", h.Get<UILabel>("NameLabel").text);
        Assert.Equal("你好", h.Get<UILabel>("ChatPanel/0/ContentLabel").text);
        // Opening the chat resets that sender's unread count to 0.
        Assert.Equal(0, AppController.Instance.ChatMessageInfos[10002].NewNum);
    }

    [Fact]
    public void DraggingARowLeftShowsDeleteBtnWhichRemovesTheConversation()
    {
        using Harness h = new Harness();
        h.SignIn();
        Stored(h, 10002, "小红", "你好");
        ToMessages(h);
        Assert.False(h.Shown("DeleteBtn"));
        // A 200-unit drag to the left reveals the delete button, which is hidden before.
        h.Do("drag MessagePrefab(Clone) -200 0");
        h.Wait(0.3);
        Assert.True(h.Shown("DeleteBtn"));
        h.Do("click DeleteBtn");
        h.Wait(0.5);
        Assert.Empty(Rows(h));
        // Reloads the stored messages, so the empty checks below prove the deletion reached
        // storage and not only the view.
        AppController.Instance.ReadChatMessage();
        Assert.Empty(AppController.Instance.ChatMessageInfos);
        Assert.Empty(AppController.Instance.CheckChatList(10001, 10002));
    }

    [Fact]
    public void TheSystemRowOpensTheSystemChatAndAWallRowOpensWallScene()
    {
        using Harness h = new Harness();
        h.SignIn();
        // Type 1 makes a system row and type 2 below makes a wall row; both come from sender 0 and
        // so are kept under the same key.
        Say(h, 0, "系统消息", "欢迎来到TalvoTo", 1);
        h.Until(() => AppController.Instance.ChatMessageInfos.ContainsKey(0), "209");
        ToMessages(h);
        h.Do("click SystemMessagePrefab(Clone)");
        h.Until(() => h.Scene == "ChatScene" && h.Get<UILabel>("ChatPanel/0/ContentLabel") is UILabel l && l.text != "", "the system chat");
        Assert.Equal("系统消息", h.Get<UILabel>("NameLabel").text);
        Assert.Equal("欢迎来到TalvoTo", h.Get<UILabel>("ChatPanel/0/ContentLabel").text);

        ToMessages(h, "BackButton");
        Say(h, 0, "聊天墙", "聊天墙开放啦", 2);
        // The wall message replaces the system one as the single row for sender 0, with an unread
        // count of 1.
        h.Until(() => Rows(h).SequenceEqual(new[] { "聊天墙: 聊天墙开放啦 (1)" }), "the wall row");
        h.Do("click SystemMessagePrefab(Clone)");
        h.Until(() => h.Scene == "WallScene", "WallScene");
        // Opening the wall row clears the unread count, as opening a chat does.
        Assert.Equal(0, AppController.Instance.ChatMessageInfos[0].NewNum);
    }

    [Fact]
    public void ContactsFriendsToTheirCardStagesIntoTheRoomBlacklistRemoved()
    {
        using Harness h = new Harness();
        ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        h.Server.Log = log.Enqueue;
        // Player 10004 is blacklisted before sign-in, so the contact counts start at 2 friends, 1
        // stage and 1 blacked player.
        lock (h.Server.State.Lock) h.Server.State.Get(10001).Blacks.Add(10004);
        h.SignIn();
        ToMessages(h);
        h.Do("click ContactBtn");
        h.Until(() => h.Get<UILabel>("MyFriendsNum").text == "2", "112, 205, 306");
        Assert.Equal(("2", "1", "1"), (h.Get<UILabel>("MyFriendsNum").text, h.Get<UILabel>("MyStagesNum").text, h.Get<UILabel>("MyBlackNum").text));

        h.Do("click MyBlacks");
        h.Wait(0.3);
        // Row names join the player id, the relation and an index, as in "10004,Blacked,0".
        Assert.Equal("婷婷", h.Get<UILabel>("10004,Blacked,0/NameLabel").text);
        h.Do("click DeleteBtn");
        h.Until(() => h.Find("10004,Blacked,0") == null, "207");
        lock (h.Server.State.Lock) Assert.Empty(h.Server.State.Get(10001).Blacks);
        // The server log shows the remove request 207 from 10001 for 10004.
        Assert.Contains(log, l => l.StartsWith("HTTP 207 player 10001 -> 1 10004"));
        Assert.Equal("0", Camera.main.GetComponent<ContactController>().MyBlackNum.text);
        h.Do("click BackBtn");
        h.Wait(0.3);

        h.Do("click MyFriends");
        h.Wait(0.3);
        // Friends are listed as 小红 then 阿杰; the row for 10003 opens that player's card under the
        // friends title.
        Assert.Equal(new[] { "小红", "阿杰" }, Children<PlayerInFans>(h, "MyFriendsPanel/PlayerParent").Select(r => r.NameLabel.text));
        h.Do("click 10003,Followed,1");
        h.Until(() => h.Scene == "UserListScene" && h.Find("TitleLabel") != null, "the card");
        h.Wait(0.1);
        Assert.Equal(("我的好友", "阿杰"), (h.Get<UILabel>("TitleLabel").text, Shown(h)));
        ToMessages(h, "BackBtn");

        h.Do("click ContactBtn");
        h.Until(() => h.Get<UILabel>("MyStagesNum").text == "1", "306");
        h.Do("click MyStages");
        h.Wait(0.3);
        Assert.Equal("欢乐舞台", h.Get<UILabel>("PlayerInStage(Clone)/NameLabel").text);
        h.Do("click IntoBtn");
        h.Until(() => h.Scene == "RoomScene" && GameObject.Find("Transition(Clone)") == null, "RoomScene");
        // IntoBtn on the followed stage enters room 1, and Back from the room returns to
        // MessageScene.
        Assert.Contains(log, l => l.StartsWith("ROOM 1001 player 10001 '小明' enters room 1"));
        Assert.Equal("欢乐舞台", h.Get<UILabel>("StageController/NameLabel").text);
        h.Do("click BackButton");
        h.Until(() => h.Scene == "MessageScene", "back from the room to where it was entered");
    }

    [Fact]
    public void ConversationsAreListedNewestFirst()
    {
        using Harness h = new Harness();
        h.SignIn();
        AppController app = AppController.Instance;
        // Traced newest first: 阿杰 (01-03 08:00), Lily (01-02 10:00), 小红 (01-02 09:00), 大伟 (01-01
        // 23:00); only the two rows whose message came from another player show an unread count.
        app.AddChat(10002, 10001, "小红", "a", "", 0, 0, true, 0, "2024-01-02 09:00:00");
        app.AddChat(10001, 10003, "阿杰", "b", "", 0, 0, false, 0, "2024-01-03 08:00:00");
        app.AddChat(10005, 10001, "大伟", "c", "", 0, 0, true, 0, "2024-01-01 23:00:00");
        app.AddChat(10001, 10006, "Lily", "d", "", 0, 0, false, 0, "2024-01-02 10:00:00");
        ToMessages(h);
        Assert.Equal(new[] { "阿杰: b", "Lily: d", "小红: a (1)", "大伟: c (1)" }, Rows(h));
    }

    [Fact]
    public void UnreadCountsAddUpUntilTheChatIsOpened()
    {
        using Harness h = new Harness();
        h.SignIn();
        Stored(h, 10002, "小红", "一");
        Stored(h, 10002, "小红", "二");
        ToMessages(h);
        // Two stored messages from one sender fold into one row that shows the latest text and a
        // count of 2.
        Assert.Equal(new[] { "小红: 二 (2)" }, Rows(h));
        Say(h, 10002, "小红", "三");
        // A third message that arrives while the scene is open raises the count to 3 in place.
        h.Until(() => Rows(h).SequenceEqual(new[] { "小红: 三 (3)" }), "the third");

        h.Do("click MessagePrefab(Clone)");
        h.Until(() => h.Scene == "ChatScene" && h.Find("ChatPanel") != null && Children<ChatItemView>(h, "ChatPanel").Length == 3, "ChatScene");
        ToMessages(h, "BackButton");
        // After the chat with all three items has been opened, the row comes back without a count.
        Assert.Equal(new[] { "小红: 三" }, Rows(h));
    }
}
