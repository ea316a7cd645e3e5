// Stand-in for the game's servers: the state they keep in memory (accounts, items, chats, rooms, codes, reports).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml;

namespace GameServer
{
    public class Account
    {
        public int PlayerID;
        public string Phone = "", Password = "", QQ = "", WeChat = "";
        public int Gender = 1;
        public string Nickname = "", HeadID = "", Location = "";
        public int BirthYear = 2000, BirthMonth = 1, BirthDay = 1;
        public int MaxHP = 100, HP = 100, FCoin;
        // Face, Hair, Mustache, Hat, Glasses, Clothes, Pants, Dress, Suit, Idle
        public Dictionary<string, int> Avatar = new Dictionary<string, int>();
        public Dictionary<int, int> Bag = new Dictionary<int, int>();
        public List<CartEntry> Cart = new List<CartEntry>();
        public HashSet<int> Follows = new HashSet<int>(), Blacks = new HashSet<int>(), FollowRooms = new HashSet<int>();
        public DateTime BonusDay = DateTime.MinValue; // the day the red packet was paid
        public int CardSeed;                          // order of the "Random" card list, new on each 212 Random
    }

    public class CartEntry { public int ItemID; public int Num; public string ShopType; }

    public class ChatItem
    {
        public int FromID, ToID, ActionID, GiftID, Type;
        public string Content, Name, HeadID, SendTime;
        public bool Fetched; // handed to the recipient by 209
    }

    public class RoomLine { public int From, Type, Flag; public string Content, Name; public long Time; }

    public class RoomInfo
    {
        public int RoomID, Creator, Max;
        public string Name, Description, Bg, CoverBig, CoverSmall;
        public List<RoomLine> History = new List<RoomLine>();
        public Dictionary<int, RoomConn> Members = new Dictionary<int, RoomConn>(); // live, by player id
        public List<int> Queue = new List<int>();                                  // waiting line for the stage
        public int Performer;                                                      // 0 = stage free
        public bool Showing;                                                       // false: 2005 sent, waiting for 1006
        public DateTime PerformerSince;
    }

    public class Item { public int ID, Price, Gender, Type; public string Name; }

    public class Report { public int PlayerID, ReportType, ReportID, ReportReason; public DateTime Time; }

    public class Feedback { public int PlayerID; public string Text; public DateTime Time; }

    public class State
    {
        public readonly object Lock = new object(); // every reader and writer holds it
        public Dictionary<int, Account> Accounts = new Dictionary<int, Account>();
        public Dictionary<int, RoomInfo> Rooms = new Dictionary<int, RoomInfo>();
        public Dictionary<int, Item> Items = new Dictionary<int, Item>();
        public List<ChatItem> Chats = new List<ChatItem>();
        public List<Report> Reports = new List<Report>();
        public List<Feedback> Feedbacks = new List<Feedback>();
        public Dictionary<string, (string Code, DateTime Expires)> Codes = new Dictionary<string, (string, DateTime)>();
        public int NextPlayerID = 10001;
        public int StartCoins = 1000, DailyBonus = 100, CodeExpiry = 300;

        public static readonly string[] AvatarKeys = { "Face", "Hair", "Mustache", "Hat", "Glasses", "Clothes", "Pants", "Dress", "Suit", "Idle" };

        public static Dictionary<string, int> NudeAvatar(int gender)
        {
            bool m = gender == 1;
            return new Dictionary<string, int>
            {
                ["Face"] = 4001, ["Hair"] = m ? 12009 : 22001, ["Mustache"] = 13000, ["Hat"] = m ? 14000 : 24000,
                ["Glasses"] = m ? 15000 : 25000, ["Clothes"] = m ? 16000 : 26000, ["Pants"] = m ? 17000 : 27000,
                ["Dress"] = 0, ["Suit"] = 0, ["Idle"] = m ? 111000 : 211000,
            };
        }

        public void LoadItems(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode n in doc.SelectSingleNode("Root").ChildNodes)
            {
                if (n is not XmlElement e) continue;
                var it = new Item { ID = int.Parse(e.GetAttribute("ID")), Price = int.Parse(e.GetAttribute("Price")), Gender = int.Parse(e.GetAttribute("Gender")), Name = e.GetAttribute("Name") };
                int.TryParse(e.GetAttribute("Type"), out it.Type);
                Items[it.ID] = it;
            }
        }

        public void LoadSeed(string path)
        {
            var root = JsonNode.Parse(File.ReadAllText(path));
            foreach (var p in root["players"].AsArray())
            {
                var a = new Account
                {
                    PlayerID = (int)p["id"], Phone = (string)p["phone"] ?? "", Password = (string)p["password"] ?? "",
                    Nickname = (string)p["nickname"], Gender = (int)p["gender"], Location = (string)p["location"] ?? "",
                    HeadID = (string)p["head"] ?? "", FCoin = (int?)p["fcoin"] ?? StartCoins,
                };
                SetBirthday(a, (string)p["birthday"]);
                a.Avatar = NudeAvatar(a.Gender);
                if (p["avatar"] is JsonObject av)
                    foreach (var kv in av)
                    {
                        a.Avatar[kv.Key] = (int)kv.Value;
                        if (Items.TryGetValue((int)kv.Value, out var it) && it.Price > 0) a.Bag[it.ID] = 1;
                    }
                foreach (var f in p["follows"]?.AsArray() ?? new JsonArray()) a.Follows.Add((int)f);
                foreach (var r in p["rooms"]?.AsArray() ?? new JsonArray()) a.FollowRooms.Add((int)r);
                Accounts[a.PlayerID] = a;
                NextPlayerID = Math.Max(NextPlayerID, a.PlayerID + 1);
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var r in root["rooms"].AsArray())
            {
                var room = new RoomInfo
                {
                    RoomID = (int)r["id"], Creator = (int)r["creator"], Max = (int)r["max"], Name = (string)r["name"],
                    Description = (string)r["description"] ?? "", Bg = (string)r["bg"] ?? "",
                    CoverBig = (string)r["coverBig"] ?? "", CoverSmall = (string)r["coverSmall"] ?? "",
                };
                foreach (var h in r["history"]?.AsArray() ?? new JsonArray())
                {
                    int from = (int)h["from"];
                    room.History.Add(new RoomLine { From = from, Type = 1, Content = (string)h["content"], Name = Accounts.TryGetValue(from, out var fa) ? fa.Nickname : "", Time = now - 600 });
                }
                Rooms[room.RoomID] = room;
            }
            // system messages (from 0) waiting for a player: Type 1 or 3 a notice, 2 the chat wall's
            foreach (var m in root["messages"]?.AsArray() ?? new JsonArray())
                Chats.Add(new ChatItem { ToID = (int)m["to"], Type = (int)m["type"], Name = (string)m["name"], Content = (string)m["content"], HeadID = "", SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
        }

        public static void SetBirthday(Account a, string ymd)
        {
            var p = (ymd ?? "").Split('-');
            if (p.Length == 3 && int.TryParse(p[0], out var y) && int.TryParse(p[1], out var m) && int.TryParse(p[2], out var d))
            {
                a.BirthYear = y; a.BirthMonth = m; a.BirthDay = d;
            }
        }

        public Account NewAccount(int gender)
        {
            var a = new Account { PlayerID = NextPlayerID++, Gender = gender == 2 ? 2 : 1, FCoin = StartCoins };
            a.Avatar = NudeAvatar(a.Gender);
            Accounts[a.PlayerID] = a;
            return a;
        }

        public Account ByPhone(string phone) => string.IsNullOrEmpty(phone) ? null : Accounts.Values.FirstOrDefault(a => a.Phone == phone);

        public Account ByPlatform(int platform, string id) => string.IsNullOrEmpty(id) ? null
            : Accounts.Values.FirstOrDefault(a => (platform == 1 ? a.QQ : a.WeChat) == id);

        public Account Get(int id) => Accounts.TryGetValue(id, out var a) ? a : null;

        public int Fans(Account a) => Accounts.Values.Count(o => o.Follows.Contains(a.PlayerID));

        // What `me` sees of `other`: Black / MutualFollow / Followed / beFollowed / UnFollow
        public string Status(Account me, Account other)
        {
            if (me.Blacks.Contains(other.PlayerID)) return "Black";
            bool mine = me.Follows.Contains(other.PlayerID), theirs = other.Follows.Contains(me.PlayerID);
            return mine && theirs ? "MutualFollow" : mine ? "Followed" : theirs ? "beFollowed" : "UnFollow";
        }

        public string NewCode(string phone)
        {
            string code = Random.Shared.Next(100000, 1000000).ToString();
            Codes[phone] = (code, DateTime.UtcNow.AddSeconds(CodeExpiry));
            return code;
        }

        // The client checks the typed code itself; the server only accepts a phone that was given a live code.
        public bool TakeCode(string phone)
        {
            if (!Codes.TryGetValue(phone, out var c) || c.Expires < DateTime.UtcNow) return false;
            Codes.Remove(phone);
            return true;
        }

        // Card list element: variant C (Birth, FansNum) or, for the exact search, variant E (BirthYear/Month/Day, Fans)
        public JsonObject Card(Account me, Account a, bool exact = false)
        {
            var o = new JsonObject { ["PlayerID"] = a.PlayerID.ToString(), ["Name"] = a.Nickname, ["Gender"] = a.Gender.ToString() };
            if (exact)
            {
                o["BirthYear"] = a.BirthYear.ToString(); o["BirthMonth"] = a.BirthMonth.ToString(); o["BirthDay"] = a.BirthDay.ToString();
            }
            else o["Birth"] = a.BirthYear + "-" + a.BirthMonth + "-" + a.BirthDay;
            o["Location"] = a.Location;
            o["HeadID"] = a.HeadID;
            o[exact ? "Fans" : "FansNum"] = Fans(a).ToString();
            foreach (var k in AvatarKeys) o["AVATAR_" + k.ToUpperInvariant()] = a.Avatar[k].ToString();
            o["FollowStatus"] = Status(me, a);
            return o;
        }

        public JsonObject RoomJson(RoomInfo r, Account me) => new JsonObject
        {
            ["RoomID"] = r.RoomID, ["RoomCreator"] = r.Creator, ["RoomName"] = r.Name, ["RoomDescription"] = r.Description,
            ["RoomMax"] = r.Max, ["RoomOnline"] = r.Members.Count, ["RoomFollow"] = me.FollowRooms.Contains(r.RoomID) ? 1 : 0,
            ["RoomBg"] = r.Bg, ["RoomCoverBig"] = r.CoverBig, ["RoomCoverSmall"] = r.CoverSmall,
        };

        // The sign-in / register answer
        public JsonObject SignIn(Account a, string imageHost)
        {
            var o = new JsonObject
            {
                ["ErrorCode"] = 1, ["BindMoblie"] = a.Phone != "" ? 1 : 0, ["Moblie"] = a.Phone,
                ["BindQQ"] = a.QQ != "" ? 1 : 0, ["BindWechat"] = a.WeChat != "" ? 1 : 0,
                ["PlayerID"] = a.PlayerID, ["Gender"] = a.Gender, ["Nickname"] = a.Nickname, ["HeadID"] = a.HeadID,
                ["BirthYear"] = a.BirthYear, ["BirthMonth"] = a.BirthMonth, ["BirthDay"] = a.BirthDay, ["Location"] = a.Location,
                ["MaxHP"] = a.MaxHP, ["HP"] = a.HP, ["FCoin"] = a.FCoin, ["Fans"] = Fans(a), ["HPTime"] = 0,
            };
            foreach (var k in AvatarKeys) o["AVATAR_" + k.ToUpperInvariant()] = a.Avatar[k];
            o["Bag"] = new JsonArray(a.Bag.Select(b => (JsonNode)new JsonObject { ["Id"] = b.Key, ["Num"] = b.Value }).ToArray());
            o["ShopCart"] = new JsonArray(a.Cart.Select(c => (JsonNode)new JsonObject
                { ["ItemID"] = c.ItemID.ToString(), ["ItemNum"] = c.Num.ToString(), ["ShopType"] = c.ShopType }).ToArray());
            o["ImageHost"] = imageHost;
            o["bDailyBonus"] = a.BonusDay != DateTime.Today;
            o["ChatRoom"] = new JsonArray(Rooms.Values.Select(r => (JsonNode)RoomJson(r, a)).ToArray());
            return o;
        }
    }
}
