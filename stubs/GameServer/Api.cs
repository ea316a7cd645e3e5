// Stand-in for the game's HTTP API: answers every RequestID from the in-memory state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class Err
    {
        public const int Ok = 1, BadRequest = 10001, NoAccount = 10002, WrongPassword = 10003, PhoneTaken = 10004,
            BadCode = 10005, NoCoins = 10006, NoItem = 10007, NoPlayer = 10008, NoRoom = 10009, BonusTaken = 10010,
            EmptyName = 10011, Self = 10012, PlatformTaken = 10013, NoPlatform = 10014, Blocked = 10015, BadPhone = 10016,
            Registered = 11032;
    }

    class Api
    {
        static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly Server server;
        State st => server.State;
        [ThreadStatic] static string note; // detail for the request's log line (one HTTP thread per request)

        public Api(Server s) { server = s; }

        static int I(JsonElement o, string k) =>
            !o.TryGetProperty(k, out var v) ? 0
            : v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble()
            : v.ValueKind == JsonValueKind.String && int.TryParse(v.GetString(), out var i) ? i : 0;

        static string S(JsonElement o, string k) =>
            !o.TryGetProperty(k, out var v) ? ""
            : v.ValueKind == JsonValueKind.String ? v.GetString()
            : v.ValueKind == JsonValueKind.Number ? v.GetRawText() : "";

        static readonly HashSet<int> PlayerRequests = new HashSet<int> { 105, 107, 111, 112, 205, 207, 208, 209, 210, 212, 213, 301, 304, 305, 306, 401, 402, 501, 530, 604, 605 };

        static JsonObject E(int code) => new JsonObject { ["ErrorCode"] = code };
        static bool PhoneOk(string p) => p.Length == 11 && p.All(char.IsDigit);

        // Answers one request body (the form field "data"); always a JSON object with ErrorCode.
        public string Handle(string data)
        {
            JsonObject res;
            int rid = 0, pid = 0;
            note = "";
            try
            {
                using var doc = JsonDocument.Parse(data);
                var q = doc.RootElement;
                rid = I(q, "RequestID");
                pid = I(q, rid == 208 ? "FromID" : "PlayerID");
                lock (st.Lock) res = Dispatch(rid, q);
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is KeyNotFoundException)
            {
                res = E(Err.BadRequest);
            }
            string body = res.ToJsonString(Out);
            if (pid == 0 && res["PlayerID"] is JsonNode id) pid = (int)id;
            server.Log($"HTTP {rid} player {pid} -> {(int)res["ErrorCode"]}{note}");
            return body;
        }

        JsonObject Dispatch(int rid, JsonElement q)
        {
            string imageHost = $"http://127.0.0.1:{server.HttpPort}/img/";
            switch (rid)
            {
                case 101: // sign in
                {
                    var a = st.ByPhone(S(q, "Mobile"));
                    if (a == null) return E(Err.NoAccount);
                    if (a.Password != S(q, "Password")) return E(Err.WrongPassword);
                    return st.SignIn(a, imageHost);
                }
                case 102: // register by phone
                {
                    string phone = S(q, "Mobile");
                    if (!PhoneOk(phone)) return E(Err.BadPhone);
                    if (st.ByPhone(phone) != null) return E(Err.PhoneTaken);
                    if (S(q, "Nickname").Trim() == "") return E(Err.EmptyName);
                    if (!st.TakeCode(phone)) return E(Err.BadCode);
                    var a = NewPlayer(q);
                    a.Phone = phone;
                    a.Password = S(q, "Password");
                    return st.SignIn(a, imageHost);
                }
                case 103: // verification code for registering
                case 603: // ... for binding a phone
                {
                    string phone = S(q, "Mobile");
                    if (!PhoneOk(phone)) return E(Err.BadPhone);
                    if (st.ByPhone(phone) != null) return E(Err.PhoneTaken);
                    return Code(phone);
                }
                case 302: // ... for a forgotten password
                {
                    string phone = S(q, "Mobile");
                    if (!PhoneOk(phone)) return E(Err.BadPhone);
                    if (st.ByPhone(phone) == null) return E(Err.NoAccount);
                    return Code(phone);
                }
                case 303: // new password
                {
                    var a = st.ByPhone(S(q, "Mobile"));
                    if (a == null) return E(Err.NoAccount);
                    if (S(q, "NewPass") == "") return E(Err.BadRequest);
                    if (!st.TakeCode(a.Phone)) return E(Err.BadCode);
                    a.Password = S(q, "NewPass");
                    return E(Err.Ok);
                }
                case 600: // is this QQ / WeChat account known?
                {
                    int platform = I(q, "Platform");
                    string id = S(q, "Platform_id");
                    if ((platform != 1 && platform != 3) || id == "") return E(Err.BadRequest);
                    if (st.ByPlatform(platform, id) != null) return E(Err.Registered);
                    return new JsonObject { ["ErrorCode"] = 1, ["Success"] = 1 };
                }
                case 601: // register by QQ / WeChat
                {
                    int platform = I(q, "Platform");
                    string id = S(q, "Platform_id");
                    if ((platform != 1 && platform != 3) || id == "") return E(Err.BadRequest);
                    if (st.ByPlatform(platform, id) != null) return E(Err.Registered);
                    if (S(q, "Nickname").Trim() == "") return E(Err.EmptyName);
                    var a = NewPlayer(q);
                    if (platform == 1) a.QQ = id; else a.WeChat = id;
                    return st.SignIn(a, imageHost);
                }
                case 602: // sign in by QQ / WeChat
                {
                    var a = st.ByPlatform(I(q, "Platform"), S(q, "Platform_id"));
                    return a == null ? E(Err.NoPlatform) : st.SignIn(a, imageHost);
                }
                case 307: // stage member heads (no PlayerID)
                {
                    var list = new JsonArray();
                    foreach (var a in Ids(S(q, "IDList")).Select(st.Get).Where(a => a != null))
                        list.Add(new JsonObject { ["PlayerID"] = a.PlayerID.ToString(), ["Nickname"] = a.Nickname, ["Gender"] = a.Gender.ToString(), ["HeadID"] = a.HeadID });
                    return new JsonObject { ["ErrorCode"] = 1, ["List"] = list };
                }
            }

            if (!PlayerRequests.Contains(rid)) return E(Err.BadRequest);
            var me = st.Get(I(q, rid == 208 ? "FromID" : "PlayerID"));
            if (me == null) return E(Err.NoPlayer);
            switch (rid)
            {
                case 105: // buy
                {
                    var buy = new List<(Item item, int n)>();
                    if (!q.TryGetProperty("BuyItems", out var arr) || arr.ValueKind != JsonValueKind.Array) return E(Err.BadRequest);
                    foreach (var b in arr.EnumerateArray())
                    {
                        if (!st.Items.TryGetValue(I(b, "ItemID"), out var it)) return E(Err.NoItem);
                        buy.Add((it, Math.Max(1, I(b, "Quantity"))));
                    }
                    int total = buy.Sum(b => b.item.Price * b.n);
                    if (total > me.FCoin) return E(Err.NoCoins);
                    me.FCoin -= total;
                    foreach (var b in buy) me.Bag[b.item.ID] = me.Bag.GetValueOrDefault(b.item.ID) + b.n;
                    return new JsonObject { ["ErrorCode"] = 1, ["FCoin"] = me.FCoin };
                }
                case 107: // save avatar
                {
                    if (q.TryGetProperty("Avatar", out var av) && av.ValueKind == JsonValueKind.Object)
                        foreach (var k in State.AvatarKeys)
                            if (av.TryGetProperty(k, out _)) me.Avatar[k] = I(av, k);
                    return E(Err.Ok);
                }
                case 111: // search by name
                {
                    string name = S(q, "SearchName").Trim();
                    var others = st.Accounts.Values.Where(a => a != me && name != "");
                    if (I(q, "isConfirm") == 0)
                        return new JsonObject { ["ErrorCode"] = 1, ["Search"] = new JsonArray(others
                            .Where(a => a.Nickname.Contains(name, StringComparison.OrdinalIgnoreCase)).Take(10)
                            .Select(a => (JsonNode)a.Nickname).ToArray()) };
                    return new JsonObject { ["ErrorCode"] = 1, ["Search"] = new JsonArray(others
                        .Where(a => string.Equals(a.Nickname, name, StringComparison.OrdinalIgnoreCase) || a.PlayerID.ToString() == name)
                        .Select(a => (JsonNode)st.Card(me, a, true)).ToArray()) };
                }
                case 112: // follow, fans and black lists
                {
                    JsonNode Row(Account a) => new JsonObject { ["Gender"] = a.Gender.ToString(), ["Name"] = a.Nickname, ["PlayerID"] = a.PlayerID.ToString(), ["HeadID"] = a.HeadID, ["Status"] = st.Status(me, a) };
                    var all = st.Accounts.Values.Where(a => a != me).ToList();
                    return new JsonObject
                    {
                        ["ErrorCode"] = 1,
                        ["Follow"] = new JsonArray(all.Where(a => me.Follows.Contains(a.PlayerID) && !me.Blacks.Contains(a.PlayerID)).Select(Row).ToArray()),
                        ["Fans"] = new JsonArray(all.Where(a => a.Follows.Contains(me.PlayerID) && !me.Blacks.Contains(a.PlayerID)).Select(Row).ToArray()),
                        ["Black"] = new JsonArray(all.Where(a => me.Blacks.Contains(a.PlayerID)).Select(Row).ToArray()),
                    };
                }
                case 205: // cards by id
                    return Cards(me, Ids(S(q, "IDList")).Select(st.Get).Where(a => a != null));
                case 207: // toggle follow (Action 0) or blacklist (Action 2)
                {
                    var t = st.Get(I(q, "FollowID"));
                    if (t == null) return E(Err.NoPlayer);
                    if (t == me) return E(Err.Self);
                    string status;
                    if (I(q, "Action") == 2)
                    {
                        if (me.Blacks.Remove(t.PlayerID)) status = st.Status(me, t);
                        else
                        {
                            me.Blacks.Add(t.PlayerID);
                            me.Follows.Remove(t.PlayerID);
                            t.Follows.Remove(me.PlayerID);
                            status = "Black";
                        }
                    }
                    else if (t.Blacks.Contains(me.PlayerID)) status = "Black"; // they blacklisted me: no follow
                    else
                    {
                        if (!me.Follows.Remove(t.PlayerID)) { me.Follows.Add(t.PlayerID); me.Blacks.Remove(t.PlayerID); }
                        status = st.Status(me, t);
                    }
                    note = $" {t.PlayerID} {status}";
                    return new JsonObject { ["ErrorCode"] = 1, ["Status"] = status };
                }
                case 208: // private chat: kept until the recipient fetches it (209)
                {
                    var to = st.Get(I(q, "ToID"));
                    if (to == null) return E(Err.NoPlayer);
                    if (to.Blacks.Contains(me.PlayerID)) return E(Err.Blocked);
                    st.Chats.Add(new ChatItem
                    {
                        FromID = me.PlayerID, ToID = to.PlayerID, ActionID = I(q, "ActionID"), GiftID = I(q, "GiftID"),
                        Content = S(q, "Content"), Name = S(q, "Name") != "" ? S(q, "Name") : me.Nickname,
                        HeadID = q.TryGetProperty("HeadID", out _) ? S(q, "HeadID") : me.HeadID,
                        SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    });
                    // the client adds HP and FCoin to its own values: chatting costs nothing here
                    return new JsonObject { ["ErrorCode"] = 1, ["HP"] = 0, ["FCoin"] = 0, ["SP"] = 0 };
                }
                case 209: // undelivered private chats to me, each once
                {
                    var list = new JsonArray();
                    foreach (var c in st.Chats.Where(c => c.ToID == me.PlayerID && !c.Fetched))
                    {
                        c.Fetched = true;
                        list.Add(new JsonObject
                        {
                            ["FromID"] = c.FromID, ["ToID"] = c.ToID, ["ActionID"] = c.ActionID, ["Content"] = c.Content,
                            ["SendTime"] = c.SendTime, ["GiftID"] = c.GiftID, ["SP"] = 0, ["FCoin"] = 0, ["Name"] = c.Name,
                            ["HeadID"] = c.HeadID, ["Type"] = c.Type,
                        });
                    }
                    return new JsonObject { ["ErrorCode"] = 1, ["Chat"] = list };
                }
                case 210: // room chat history
                {
                    if (!st.Rooms.TryGetValue(I(q, "RoomID"), out var r)) return E(Err.NoRoom);
                    return new JsonObject { ["ErrorCode"] = 1, ["RoomChat"] = new JsonArray(r.History.Skip(Math.Max(0, r.History.Count - 50)).Select(l => (JsonNode)new JsonObject
                    {
                        ["From"] = l.From.ToString(), ["Type"] = l.Type.ToString(), ["Flag"] = l.Flag, ["Content"] = l.Content,
                        ["Name"] = l.Name, ["Time"] = l.Time.ToString(),
                    }).ToArray()) };
                }
                case 212: // first cards of "Hot" or "Random"
                    if (S(q, "Type") == "Random") me.CardSeed = Random.Shared.Next();
                    return Cards(me, CardList(me, S(q, "Type")).Take(10));
                case 213: // more cards
                    return Cards(me, CardList(me, S(q, "Type")).Skip(Math.Max(0, I(q, "Num"))).Take(Math.Clamp(I(q, "Size"), 1, 50)));
                case 301: // feedback
                    st.Feedbacks.Add(new Feedback { PlayerID = me.PlayerID, Text = S(q, "Text"), Time = DateTime.Now });
                    note = $" feedback '{S(q, "Text")}'";
                    return E(Err.Ok);
                case 304: // new nickname
                {
                    string name = S(q, "NewName").Trim();
                    if (name == "") return E(Err.EmptyName);
                    me.Nickname = name;
                    return E(Err.Ok);
                }
                case 305: // toggle following a room
                {
                    int id = I(q, "RoomID");
                    if (!st.Rooms.ContainsKey(id)) return E(Err.NoRoom);
                    if (!me.FollowRooms.Remove(id)) me.FollowRooms.Add(id);
                    return E(Err.Ok);
                }
                case 306: // followed rooms
                    return new JsonObject { ["ErrorCode"] = 1, ["RoomList"] = new JsonArray(st.Rooms.Values.Where(r => me.FollowRooms.Contains(r.RoomID)).Select(r => (JsonNode)new JsonObject
                    {
                        ["RoomID"] = r.RoomID, ["RoomName"] = r.Name, ["RoomOnline"] = r.Members.Count, ["RoomMax"] = r.Max,
                        ["RoomCoverSmall"] = r.CoverSmall, ["RoomBg"] = r.Bg, ["RoomCoverBig"] = r.CoverBig,
                    }).ToArray()) };
                case 401: // cart: the item's quantity, as the client's own Player.SetCart keeps it (0 or less removes it)
                {
                    int id = I(q, "ItemID"), n = I(q, "ItemNum");
                    string type = S(q, "ShopType") == "" ? "Avatar" : S(q, "ShopType");
                    var c = me.Cart.FirstOrDefault(x => x.ItemID == id && x.ShopType == type);
                    if (c == null) me.Cart.Add(c = new CartEntry { ItemID = id, ShopType = type });
                    c.Num = n;
                    if (c.Num <= 0) me.Cart.Remove(c);
                    return E(Err.Ok);
                }
                case 402: // daily red packet
                    if (me.BonusDay == DateTime.Today) return E(Err.BonusTaken);
                    me.BonusDay = DateTime.Today;
                    me.FCoin += st.DailyBonus;
                    return new JsonObject { ["ErrorCode"] = 1, ["FCoin"] = me.FCoin };
                case 501: // report a player, a room or the app
                {
                    var r = new Report { PlayerID = me.PlayerID, ReportType = I(q, "ReportType"), ReportID = I(q, "ReportID"), ReportReason = I(q, "ReportReason"), Time = DateTime.Now };
                    st.Reports.Add(r);
                    note = $" report type {r.ReportType} id {r.ReportID} reason {r.ReportReason}";
                    return E(Err.Ok);
                }
                case 530: // profile
                {
                    string name = S(q, "Nickname").Trim();
                    if (name == "") return E(Err.EmptyName);
                    me.Nickname = name;
                    State.SetBirthday(me, S(q, "Birthday"));
                    me.Location = S(q, "Location");
                    me.HeadID = S(q, "HeadID");
                    return E(Err.Ok);
                }
                case 604: // bind a phone (after 603)
                {
                    string phone = S(q, "Mobile");
                    if (!PhoneOk(phone)) return E(Err.BadPhone);
                    var owner = st.ByPhone(phone);
                    if (owner != null && owner != me) return E(Err.PhoneTaken);
                    if (S(q, "Password") == "") return E(Err.BadRequest);
                    if (!st.TakeCode(phone)) return E(Err.BadCode);
                    me.Phone = phone;
                    me.Password = S(q, "Password");
                    return E(Err.Ok);
                }
                case 605: // bind QQ / WeChat
                {
                    int platform = I(q, "Platform");
                    string id = S(q, "Platform_id");
                    if ((platform != 1 && platform != 3) || id == "") return E(Err.BadRequest);
                    var owner = st.ByPlatform(platform, id);
                    if (owner != null && owner != me) return E(Err.PlatformTaken);
                    if (platform == 1) me.QQ = id; else me.WeChat = id;
                    return E(Err.Ok);
                }
            }
            return E(Err.BadRequest);
        }

        JsonObject Code(string phone)
        {
            string code = st.NewCode(phone);
            note = " code " + code + " for " + phone;
            return new JsonObject { ["ErrorCode"] = 1, ["Vcode"] = code, ["Expiry"] = st.CodeExpiry };
        }

        Account NewPlayer(JsonElement q)
        {
            var a = st.NewAccount(I(q, "Gender"));
            a.Nickname = S(q, "Nickname").Trim();
            a.HeadID = S(q, "HeadID");
            State.SetBirthday(a, S(q, "Birthday"));
            note = $" new player '{a.Nickname}'";
            return a;
        }

        static IEnumerable<int> Ids(string list) =>
            list.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => int.TryParse(s.Trim(), out var i) ? i : 0).Where(i => i > 0);

        JsonObject Cards(Account me, IEnumerable<Account> list) =>
            new JsonObject { ["ErrorCode"] = 1, ["List"] = new JsonArray(list.Select(a => (JsonNode)st.Card(me, a)).ToArray()) };

        // Players to browse: everyone but me and those I blacklisted; "Hot" by fans, "Random" in my current shuffled order
        IEnumerable<Account> CardList(Account me, string type)
        {
            var all = st.Accounts.Values.Where(a => a != me && !me.Blacks.Contains(a.PlayerID));
            return type == "Random"
                ? all.OrderBy(a => HashCode.Combine(a.PlayerID, me.CardSeed)).ThenBy(a => a.PlayerID)
                : all.OrderByDescending(st.Fans).ThenBy(a => a.PlayerID);
        }
    }
}
