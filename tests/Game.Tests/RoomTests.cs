// RoomListScene and RoomScene, with other members speaking the room protocol; then the rules they rest on.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class RoomTests
{
    // Another member of room 1: speaks the room protocol and keeps every frame the server sends it.
    sealed class Member : IDisposable
    {
        public readonly int Id;
        /// <summary>
        /// One TCP connection to the server's room port; Dispose closes it, which also ends the
        /// read thread.
        /// </summary>
        readonly Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        /// <summary>
        /// Every received frame in arrival order; the reader thread and the test thread share it,
        /// so each access locks it.
        /// </summary>
        readonly List<(int cmd, byte[] body)> got = new List<(int, byte[])>();

        public Member(Harness h, int id)
        {
            Id = id;
            // The server greets the connection with frame 2000, which carries a 4-byte number the
            // sign-in hash is built from.
            s.Connect("127.0.0.1", h.Server.RoomPort);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Each frame has a 6-byte head: bytes 2-3 are the command and bytes 4-5
                        // the body length, both big-endian.
                        byte[] head = Read(s, 6), body = Read(s, BinaryPrimitives.ReadInt16BigEndian(head.AsSpan(4)));
                        lock (got) got.Add((BinaryPrimitives.ReadInt16BigEndian(head.AsSpan(2)), body));
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            // Waits for the greeting before sending 1001.
            h.Until(() => Last(2000) != null, "2000");
            byte[] nick = Encoding.UTF8.GetBytes("m" + id);
            // Lower-case hex MD5 of the greeting number in decimal followed by the key string;
            // with 1234 it hashes "1234YOUR_ROOM_KEY".
            string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(BinaryPrimitives.ReadInt32BigEndian(Last(2000)) + "YOUR_ROOM_KEY"))).ToLowerInvariant();
            // 1001 body: 2-byte nickname length, nickname bytes, 4-byte player id, 4-byte room 1,
            // then the 32 hash characters.
            Send(1001, Be(nick.Length, 2).Concat(nick).Concat(Be(id)).Concat(Be(1)).Concat(Encoding.ASCII.GetBytes(hash)).ToArray());
            // 2001 answers a successful entry.
            h.Until(() => Last(2001) != null, "2001");
        }

        public void Send(int cmd, byte[] body) { s.Send(Frame(cmd, body)); }

        // The body of the last frame with this command, or null
        public byte[] Last(int cmd) { lock (got) return got.LastOrDefault(f => f.cmd == cmd).body; }

        public int Count(int cmd) { lock (got) return got.Count(f => f.cmd == cmd); }

        public string LastChat()
        {
            byte[] b = Last(2103);
            // The text of a 2103 starts after the 2-byte name length, the name and 12 bytes of
            // fixed fields: for "小红" (6 bytes) it starts at 14 + 6 = 20.
            int at = b == null ? 0 : 14 + BinaryPrimitives.ReadInt16BigEndian(b);
            return b == null ? null : Encoding.UTF8.GetString(b, at, b.Length - at);
        }

        // Goes on stage: 1004, then 1006 (a bare female avatar) at its turn (2005)
        public void Up(Harness h)
        {
            // The turn to wait for is one past the 2005 frames seen so far, so an earlier turn
            // cannot satisfy the wait.
            int turn = Count(2005) + 1;
            Queue();
            Ready(h, turn);
        }

        /// <summary>
        /// 1004 body: the member's id and a 4-byte zero.
        /// </summary>
        public void Queue() { Send(1004, Be(Id).Concat(Be(0)).ToArray()); }

        public void Ready(Harness h, int turn)
        {
            // Sending 1006 before its own 2005 arrives would be out of turn, so this waits for
            // that count.
            h.Until(() => Count(2005) == turn, "2005");
            // Ten 4-byte values followed by a 2-byte 2.
            Send(1006, new[] { 0, 4001, 22001, 13000, 24000, 25000, 26000, 27000, 0, 0 }.SelectMany(v => Be(v)).Concat(Be(2, 2)).ToArray());
        }

        public void Dispose() { s.Close(); }
    }

    static byte[] Be(int v, int size = 4)
    {
        byte[] b = new byte[size];
        // Big-endian, 2 bytes for size 2 and 4 bytes otherwise; the short cast keeps the low 16
        // bits.
        if (size == 2) BinaryPrimitives.WriteInt16BigEndian(b, (short)v); else BinaryPrimitives.WriteInt32BigEndian(b, v);
        return b;
    }

    static byte[] Frame(int cmd, IEnumerable<byte> body)
    {
        byte[] b = body.ToArray();
        // The head is 1, the command and the body length, each 2 bytes big-endian; Frame(2000,
        // Be(1234)) gives 00 01 07 D0 00 04 00 00 04 D2.
        return Be(1, 2).Concat(Be(cmd, 2)).Concat(Be(b.Length, 2)).Concat(b).ToArray();
    }

    // The body of the next frame with this command that the client sends (earlier ones are passed over)
    static byte[] Body(Socket c, int cmd)
    {
        while (true)
        {
            // Frames with other commands are read whole and dropped, which keeps the stream
            // aligned on frame heads.
            byte[] head = Read(c, 6), body = Read(c, BinaryPrimitives.ReadInt16BigEndian(head.AsSpan(4)));
            if (BinaryPrimitives.ReadInt16BigEndian(head.AsSpan(2)) == cmd) return body;
        }
    }

    static byte[] Read(Socket s, int n)
    {
        byte[] b = new byte[n];
        // Receive may return fewer bytes than asked, so this loops until n are in; 0 means the
        // peer closed.
        for (int got = 0; got < n;)
        {
            int k = s.Receive(b, got, n - got, SocketFlags.None);
            if (k <= 0) throw new IOException("closed");
            got += k;
        }
        return b;
    }

    // RoomListScene's cards have slid in (and the transition is over)
    static void CardsIn(Harness h)
    {
        // Cards at x 0 means the slide-in has ended.
        h.Until(() => h.Scene == "RoomListScene" && GameObject.Find("Transition(Clone)") == null && h.Find("CardPrefab(Clone)") != null
            && h.Find("Cards").transform.localPosition.x == 0, "cards");
    }

    static void ToRooms(Harness h)
    {
        h.SignIn();
        h.Do("click StageBtn");
        CardsIn(h);
    }

    static void Enter(Harness h, string button = "EnterButton")
    {
        h.Do("click " + button);
        h.Until(() => h.Scene == "RoomScene" && GameObject.Find("Transition(Clone)") == null, "RoomScene");
    }

    // In room 1 with its history (two lines) shown
    static void ToRoom(Harness h)
    {
        ToRooms(h);
        Enter(h);
        h.Until(() => Lines(h).Length == 2, "210");
    }

    static string Label(Harness h, string name) { return h.Get<UILabel>(name).text; }

    // The components T on the children of an object
    static T[] Rows<T>(Harness h, string parent) where T : Component
    {
        GameObject p = h.Find(parent);
        // A missing parent gives an empty array, so polling can start before the object exists;
        // children without T are skipped.
        return p == null ? new T[0] : p.transform.Cast<Transform>().Select(t => t.GetComponent<T>()).Where(c => c != null).ToArray();
    }

    /// <summary>
    /// One "name: text" per chat line, in child order.
    /// </summary>
    static string[] Lines(Harness h) { return Rows<ChatInStage>(h, "ChatParent").Select(c => c.Name.text + ": " + c.Message.text).ToArray(); }

    /// <summary>
    /// Read under the server lock because the server thread changes membership.
    /// </summary>
    static int[] InRoom(Harness h, int room) { lock (h.Server.State.Lock) return h.Server.State.Rooms[room].Members.Keys.ToArray(); }

    [Fact]
    public void CardsSlideInAndTheCardInFrontDrivesTheFollowButton()
    {
        using Harness h = new Harness();
        h.SignIn();
        h.Do("click StageBtn");
        h.Until(() => h.Scene == "RoomListScene" && h.Find("CardPrefab(Clone)") != null, "RoomListScene");
        // The cards start off to the right and slide to x 0.
        Assert.True(h.Find("Cards").transform.localPosition.x > 0);
        h.Until(() => h.Find("Cards").transform.localPosition.x == 0, "slid in");
        Assert.Equal(new[] { "欢乐舞台 0/50", "深夜电台 0/30", "新人秀场 0/40" },
            Rows<RoomCardView>(h, "Cards").Select(c => c.NameLabel.text + " " + c.OnlineLabel.text));
        // Room 1, which is in front first, is already followed, so the button offers to unfollow.
        Assert.Equal("取消关注", Label(h, "FollowLabel"));

        h.Do("drag CardPrefab(Clone) -300 0");
        // One card step is 560 units, so -560 puts the second card, 深夜电台, in front.
        h.Until(() => h.Find("Cards").transform.localPosition.x == -560, "next card");
        h.Wait(0.1);
        Assert.Equal("关注舞台", Label(h, "FollowLabel"));
        // EnterButton belongs to the card in front.
        Assert.Equal("深夜电台", h.Find("EnterButton").GetComponentInParent<RoomCardView>().Room.Name);
    }

    [Fact]
    public void FollowButtonFollowsTheRoomInFront()
    {
        using Harness h = new Harness();
        ToRooms(h);
        h.Do("click FollowBtn");
        // The click unfollows room 1 by request 305: the label and sprites switch to the follow
        // state, and the server drops room 1.
        h.Until(() => Label(h, "FollowLabel") == "关注舞台", "305");
        Assert.Equal("UIPublic_Button_005", h.Get<UISprite>("FollowBtn").spriteName);
        Assert.Equal("UIPublic_Icon_FocusOn", h.Get<UISprite>("FollowSprite").spriteName);
        lock (h.Server.State.Lock) Assert.DoesNotContain(1, h.Server.State.Get(10001).FollowRooms);
    }

    [Fact]
    public void ListShowsRowsWithLikeMarksAndGoesBackToTheCards()
    {
        using Harness h = new Harness();
        ToRooms(h);
        h.Do("click ListBtn");
        h.Wait(0.3);
        StageListItem[] rows = Rows<StageListItem>(h, "ListParent");
        Assert.Equal(new[] { "欢乐舞台 0/50 True", "深夜电台 0/30 False", "新人秀场 0/40 False" },
            rows.Select(r => r.NameLabel.text + " " + r.NumLabel.text + " " + r.LikeIcon.activeSelf));
        h.Do("click CardBtn");
        // CardBtn destroys the list view and brings the cards back.
        Assert.Null(h.Find("ListObject"));
        Assert.NotNull(h.Find("CardObject/FollowBtn"));
    }

    [Fact]
    public void EnterByCardAndByRow()
    {
        using Harness h = new Harness();
        ToRooms(h);
        h.Do("drag CardPrefab(Clone) -300 0");
        h.Until(() => h.Find("Cards").transform.localPosition.x == -560, "next card");
        Enter(h);
        Assert.Equal("深夜电台", Label(h, "NameLabel"));
        // Entering from the second card puts 10001 into room 2 on the server.
        Assert.Equal(new[] { 10001 }, InRoom(h, 2));

        h.Do("click BackButton");
        CardsIn(h);
        h.Do("click ListBtn");
        h.Wait(0.3);
        // The first row's IntoBtn enters room 1.
        Enter(h, "IntoBtn");
        Assert.Equal("欢乐舞台", Label(h, "NameLabel"));
        Assert.Equal(new[] { 10001 }, InRoom(h, 1));
    }

    [Fact]
    public void RoomNameBackgroundAndHistory()
    {
        using Harness h = new Harness();
        ToRoom(h);
        Assert.Equal("欢乐舞台", Label(h, "NameLabel"));
        Assert.Equal("stage1_bg", h.Get<UITexture>("StageBG").mainTexture.name);
        // Room 1's seeded history gives these two lines.
        Assert.Equal(new[] { "小红: 欢迎来到欢乐舞台！", "Lily: 大家好~" }, Lines(h));
    }

    [Fact]
    public void ChatWithTheOtherMembers()
    {
        using Harness h = new Harness();
        ToRoom(h);
        using Member m = new Member(h, 10002);
        h.Do("type input 大家好");
        h.Do("click SendButton");
        h.Wait(0.1);
        // The own line shows at once, before any answer from the server.
        Assert.Equal("小明: 大家好", Lines(h).Last());
        // The input clears only later, and the other member receives the line as a 2103.
        h.Until(() => m.LastChat() == "大家好" && h.Get<UIInput>("input").value == "", "2103 to the other, 2003 to me");

        // 1003 body: two 2-byte zeros, then the text; the line shows 小红, the name of account
        // 10002.
        m.Send(1003, Be(0, 2).Concat(Be(0, 2)).Concat(Encoding.UTF8.GetBytes("你好")).ToArray());
        h.Until(() => Lines(h).Last() == "小红: 你好", "2103");
    }

    [Fact]
    public void GoOnStageAfterTheOtherAndWatchIt()
    {
        using Harness h = new Harness();
        ToRoom(h);
        using Member m = new Member(h, 10002);
        m.Up(h);
        // The other member's 2106 makes the client show its model.
        h.Until(() => h.Find("Stage/StageFemale(Clone)") != null, "2106: the performer's model");

        h.Do("click SendUpButton");
        // Clicking queues the player; 2004 gives place 1, behind the one performing.
        h.Until(() => h.Find("WaitingButton") != null && Label(h, "LineLabel") == "1", "2004: place in line");
        // 1005 with its own id ends the other's show, so the client's turn comes: 2005, then the
        // client's 1006, then the server's 2106.
        m.Send(1005, Be(m.Id));
        h.Until(() => h.Find("Stage/StageMale(Clone)") != null && h.Find("Acting") != null, "own turn: 2005, 1006, 2006");
        Assert.Null(h.Find("Stage/StageFemale(Clone)"));
        // On its turn the client posts a stock line with its own name.
        Assert.Equal("小明: 后面的朋友！前面的朋友！看向我！大声呼喊我的名字 —— 小明！", Lines(h).Last());
        h.Until(() => m.Last(2106) != null && BinaryPrimitives.ReadInt32BigEndian(m.Last(2106)) == 10001, "2106 to the other");
        // Offset 44 is past the 4-byte id and ten 4-byte values, at the trailing 2-byte field,
        // which is 1 as the client's 1006 sends it.
        Assert.Equal(1, BinaryPrimitives.ReadInt16BigEndian(m.Last(2106).AsSpan(44)));

        m.Queue();
        // The show ends by itself; this wait allows up to 30 seconds.
        h.Until(() => h.Find("SendUpButton") != null, "the show's end", 30);
        Assert.Null(h.Find("Stage/StageMale(Clone)"));
        // The queued member then gets its second 2005.
        h.Until(() => m.Count(2005) == 2, "1005: the next in line goes on");
    }

    [Fact]
    public void MembersAndTheirCards()
    {
        using Harness h = new Harness();
        ToRoom(h);
        // Nine seeded players, 10002 to 10010, plus the two new accounts below make eleven other
        // members.
        List<int> ids = Enumerable.Range(10002, 9).ToList();
        lock (h.Server.State.Lock)
            for (int i = 0; i < 2; i++)
            {
                GameServer.Account a = h.Server.State.NewAccount(2);
                a.Nickname = "新" + i;
                ids.Add(a.PlayerID);
            }
        List<Member> members = ids.Select(id => new Member(h, id)).ToList();
        // Each member's entry reaches the client as a 2101; the client's own id is not in this
        // list.
        h.Until(() => StageSettingCtrl.StageMembers.Count == 11, "2101 of each");

        h.Do("click SettingBtn");
        h.Wait(0.3);
        h.Do("click StageMemberBtn");
        // Request 307 loads the member list ten at a time, so the eleventh member comes only with
        // LoadMoreBtn.
        h.Until(() => Rows<StageMember>(h, "MemberParent").Length == 10, "307");
        Assert.Equal("小红", Rows<StageMember>(h, "MemberParent")[0].NameLabel.text);
        h.Do("click LoadMoreBtn");
        h.Until(() => Rows<StageMember>(h, "MemberParent").Length == 11, "307 for the rest");
        Assert.Equal("新1", Rows<StageMember>(h, "MemberParent").Last().NameLabel.text);
        h.Do("click MemberPrefab(Clone)");
        h.Until(() => h.Scene == "UserListScene", "205 then the card");
        // The card opened from the member list is marked 5 and holds 10002.
        Assert.Equal((5, 10002), (AppController.Instance.TalvoToShowCard, AppController.Instance.StageMembersCard.Single().player.GetPlayerID()));
        members.ForEach(m => m.Dispose());

        // Restarts the app and enters the room afresh, without the members.
        h.Start();
        h.Until(() => h.Scene == "MainScene", "auto sign-in");
        h.Do("click StageBtn");
        CardsIn(h);
        Enter(h);
        h.Until(() => Lines(h).Length == 2, "210");
        h.Do("click HeadBtn");
        h.Until(() => h.Scene == "UserListScene", "205 then the card");
        // The card opened from the head button is marked 4 and also holds 10002.
        Assert.Equal((4, 10002), (AppController.Instance.TalvoToShowCard, AppController.Instance.StagePlayerCard.Single().player.GetPlayerID()));
        h.Until(() => h.Get<UILabel>("UserCard(Clone)/NameLabel")?.text == "小红" && h.Get<UILabel>("TitleLabel").text == "查看卡牌", "the card");

        // Back from the card enters the room again, on one connection that still carries the chat.
        ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        // Records only what happens from here on.
        h.Server.Log = l => log.Enqueue(l);
        h.Do("click BackBtn");
        h.Until(() => h.Scene == "RoomScene" && Lines(h).Length == 2, "back in the room");
        Thread.Sleep(2500); // a connection left open would reconnect by now and push this one out
        h.Do("type input 又回来了");
        h.Do("click SendButton");
        h.Until(() => h.Get<UIInput>("input").value == "", "2003");
        // Exactly one "enters room" line: Back entered the room once, and no second connection
        // entered.
        Assert.Single(log, l => l.Contains("enters room"));
    }

    [Fact]
    public void ReportTheRoom()
    {
        using Harness h = new Harness();
        ToRoom(h);
        h.Do("click SettingBtn");
        h.Wait(0.3);
        h.Do("click ReportBtn");
        h.Wait(0.3);
        // Report2 is the second reason; confirming sends request 501.
        h.Do("click Report2");
        Assert.Equal("确认举报该舞台吗？", Label(h, "ConfirmBox/NoticeLabel"));
        h.Do("click ConfirmBox/EnterButton");
        h.Until(() => h.Shown("ReportSucessPanel/FinishBtn"), "501");
        lock (h.Server.State.Lock)
        {
            GameServer.Report r = h.Server.State.Reports.Single();
            // Type 2, the id of room 1, and reason 2.
            Assert.Equal((2, 1, 2), (r.ReportType, r.ReportID, r.ReportReason));
        }
    }

    [Fact]
    public void PictureAndVoiceLines()
    {
        using Harness h = new Harness();
        ToRoom(h);
        // The P key posts a picture line; its download fails and shows the failure texture.
        h.Do("key P");
        h.Until(() => h.Find("Pic") != null && h.Find("PicMessagePre(Clone)/Loading") == null, "the picture's download");
        Assert.Equal("failDownPic", h.Get<UITexture>("Pic").mainTexture.name);
        h.Do("click Pic");
        // Clicking a failed picture retries, showing the spinner until the download fails again.
        Assert.NotNull(h.Find("PicMessagePre(Clone)/Loading"));
        h.Until(() => h.Find("PicMessagePre(Clone)/Loading") == null, "the retry");

        // A drag of zero distance on TalkButton records a voice line whose Url is a local file.
        h.Do("drag TalkButton 0 0");
        h.Until(() => h.Find("Icon") != null, "voicePath");
        h.Wait(0.1);
        string voice = h.Find("Icon").GetComponentInParent<TalkInStage>().Url;
        Assert.True(File.Exists(voice));
        StringWriter log = new StringWriter();
        TextWriter was = Console.Out;
        Console.SetOut(log);
        // With Verbose on, the engine host writes phone calls to Console, which is redirected here
        // to catch playVoice.
        EngineHost.Verbose = true;
        try
        {
            h.Do("click Icon");
            h.Until(() => log.ToString().Contains("phone: playVoice(" + voice + ")"), "playVoice");
        }
        finally
        {
            // Restored in finally so a failed wait does not leave the console redirected for later
            // tests.
            EngineHost.Verbose = false;
            Console.SetOut(was);
        }
        // The recording gone, its download fails: the spinner stops.
        File.Delete(voice);
        // Clicking now starts a download that fails, and the spinner stops.
        h.Do("click Icon");
        Assert.NotNull(h.Find("TalkMessagePre(Clone)/Loading"));
        h.Until(() => h.Find("TalkMessagePre(Clone)/Loading") == null, "the failed voice download");
    }

    [Fact]
    public void BackClosesTheRoomAndARoomCanBeEnteredAgain()
    {
        using Harness h = new Harness();
        ToRoom(h);
        using Member m = new Member(h, 10002);
        h.Do("click BackButton");
        // Back leaves room 1 on the server, and the other member gets 2108.
        h.Until(() => h.Scene == "RoomListScene" && InRoom(h, 1).Length == 1 && m.Last(2108) != null, "left: 2108");

        CardsIn(h);
        Enter(h);
        // Entering again puts both players in room 1, and chat, stage and queue work as on the
        // first visit.
        Assert.Equal(new[] { 10001, 10002 }, InRoom(h, 1).OrderBy(i => i));
        h.Do("type input 又来了");
        h.Do("click SendButton");
        h.Until(() => m.LastChat() == "又来了", "1003 on the second visit");
        m.Up(h);
        h.Until(() => h.Find("Stage/StageFemale(Clone)") != null, "2106 on the second visit");
        h.Do("click SendUpButton");
        h.Until(() => Label(h, "LineLabel") == "1", "2004 on the second visit");
    }

    [Fact]
    public void RoomFramesTheClientBuildsAndParses()
    {
        using Harness h = new Harness();
        // Port 0 lets the system choose a free port; the client is pointed at it instead of the
        // server.
        TcpListener fake = new TcpListener(IPAddress.Loopback, 0);
        fake.Start();
        ToRooms(h);
        AppController.Instance.RoomPort = ((IPEndPoint)fake.LocalEndpoint).Port;
        h.Do("click EnterButton");
        using Socket c = fake.AcceptSocket();
        // Only one connection is expected, so listening stops after it is accepted.
        fake.Stop();
        // Body blocks on Receive, so a 10-second timeout turns a missing frame into a failure.
        c.ReceiveTimeout = 10000;
        c.Send(Frame(2000, Be(1234)));
        byte[] md5 = Encoding.ASCII.GetBytes(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("1234YOUR_ROOM_KEY"))).ToLowerInvariant());
        // The expected 1001: a length of 6 because "小明" is 6 UTF-8 bytes, then id 10001, room 1
        // and the hash of "1234" with the key.
        Assert.Equal(Be(6, 2).Concat(Encoding.UTF8.GetBytes("小明")).Concat(Be(10001)).Concat(Be(1)).Concat(md5), Body(c, 1001));

        // 2001 (two members, not queued) split across two reads
        byte[] enter = Frame(2001, Be(2, 2).Concat(Be(10002)).Concat(Be(10003)).Concat(Be(0)).Concat(Be(0)).Concat(Be(0, 2)));
        // Splitting after 9 bytes puts the head and 3 body bytes in the first read, so the client
        // must wait for the rest.
        c.Send(enter[..9]);
        Thread.Sleep(100);
        c.Send(enter[9..]);
        h.Until(() => h.Scene == "RoomScene" && GameObject.Find("Transition(Clone)") == null, "RoomScene");
        // The two member ids come from the 2001 body's 2-byte count and the ids after it.
        Assert.Equal(new[] { 10002, 10003 }, StageSettingCtrl.StageMembers);

        // a 2103 chat line and a 2106 performer in one read
        byte[] name = Encoding.UTF8.GetBytes("小红");
        // Sending both frames at once checks that the client parses more than one frame from a
        // single read.
        c.Send(Frame(2103, Be(name.Length, 2).Concat(name).Concat(Be(0, 2)).Concat(Be(0, 2)).Concat(Be(10002)).Concat(Be(1700000000)).Concat(Encoding.UTF8.GetBytes("嗨")))
            .Concat(Frame(2106, Be(10002).Concat(Be(2)).Concat(new byte[36]).Concat(Be(2, 2)))).ToArray());
        h.Until(() => Lines(h).Contains("小红: 嗨") && h.Find("Stage/StageFemale(Clone)") != null, "2103 and 2106");

        h.Do("type input 好");
        h.Do("click SendButton");
        // 1003 from the client: two 2-byte zeros, then the text.
        Assert.Equal(Be(0, 2).Concat(Be(0, 2)).Concat(Encoding.UTF8.GetBytes("好")), Body(c, 1003));
        h.Do("click SendUpButton");
        // 1004: the own id and a 4-byte zero.
        Assert.Equal(Be(10001).Concat(Be(0)), Body(c, 1004));
        // An empty 2005 gives the client its turn, and it answers with 1006: its avatar values and
        // a trailing 2-byte 1.
        c.Send(Frame(2005, new byte[0]));
        int[] avatar = { 0, 4001, 12010, 13000, 14000, 15000, 16001, 17001, 0, 0 };
        Assert.Equal(avatar.SelectMany(v => Be(v)).Concat(Be(1, 2)), Body(c, 1006));
    }

    [Fact]
    public void QueuePlaceCountsDownAsPerformersChange()
    {
        using Harness h = new Harness();
        ToRoom(h);
        using Member first = new Member(h, 10002), second = new Member(h, 10003);
        // The first member performs and the second queues behind it.
        first.Up(h);
        h.Until(() => h.Find("Stage/StageFemale(Clone)") != null, "2106");
        second.Queue();
        h.Until(() => second.Last(2004) != null, "2004");
        h.Do("click SendUpButton");
        // Queued after the second member, the client is place 2.
        h.Until(() => Label(h, "LineLabel") == "2", "2004: second in line");

        first.Send(1005, Be(first.Id));
        // The second member's first 2005 is turn 1; its 2106 moves the client to place 1.
        second.Ready(h, 1);
        h.Until(() => Label(h, "LineLabel") == "1", "2106: next in line");
        second.Send(1005, Be(second.Id));
        // When the second member ends, the client performs and the place label goes.
        h.Until(() => h.Find("Acting") != null && h.Find("LineLabel") == null, "own turn");
    }

    [Fact]
    public void MembersAreKeptOnEnterAndLeave()
    {
        using Harness h = new Harness();
        ToRooms(h);
        // Disposed by hand below, not by using, so that it leaves mid-test.
        Member early = new Member(h, 10002);
        Enter(h);
        // A member already present comes in the 2001 sent on entry.
        Assert.Equal(new[] { 10002 }, StageSettingCtrl.StageMembers);
        using Member late = new Member(h, 10003);
        // A member who joins later arrives by 2101, and one who leaves is removed by 2108.
        h.Until(() => StageSettingCtrl.StageMembers.Contains(10003), "2101");
        early.Dispose();
        h.Until(() => !StageSettingCtrl.StageMembers.Contains(10002), "2108");
        Assert.Equal(new[] { 10003 }, StageSettingCtrl.StageMembers);
    }

    [Fact]
    public void EnterRetriesAfterAnUnresolvableHost()
    {
        using Harness h = new Harness();
        ToRooms(h);
        // The host cannot be resolved, so the first try fails.
        AppController.Instance.RoomHost = "nohost.invalid";
        h.Do("click EnterButton");
        Thread.Sleep(500);
        // The static host is set to loopback; the test expects the next retry to reach RoomScene.
        ChatRoomManager.m_ServerHost = "127.0.0.1";
        h.Until(() => h.Scene == "RoomScene", "RoomScene on the next try");
    }

    [Fact]
    public void ChatWhileTheRoomReconnectsShowsTheOwnLine()
    {
        using Harness h = new Harness();
        ToRoom(h);
        // With the server stopped the room is reconnecting, yet the own line is still shown at
        // once.
        h.Server.Stop();
        Thread.Sleep(300);
        h.Do("type input 还在吗");
        h.Do("click SendButton");
        h.Wait(0.1);
        Assert.Equal("小明: 还在吗", Lines(h).Last());
    }
}
