// Stand-in for the game's stage-room TCP server: enter, members, chat relay, the stage queue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace GameServer
{
    public class RoomConn : Conn
    {
        public string Name;
        public RoomConn(Socket s) : base(s) { }
    }

    class Room
    {
        const string PrivateKey = "YOUR_ROOM_KEY";
        readonly Server server;
        State st => server.State;

        public Room(Server s) { server = s; }

        public static void Serve(Server server, Socket s) => server.Room.Run(new RoomConn(s));

        void Run(RoomConn c)
        {
            int key = Random.Shared.Next(1, int.MaxValue);
            c.Send(Be.Frame(2000, new Be().I32(key).ToArray()));
            RoomInfo room = null;
            try
            {
                while (Be.Read(c.Socket, out int cmd, out byte[] b))
                {
                    if (cmd == 1001) { room = Enter(c, b, key); if (room == null) return; continue; }
                    if (cmd == 1002) { c.Send(Be.Frame(2002)); server.Log($"ROOM 1002 player {c.PlayerID} -> 2002"); continue; }
                    if (room == null) continue;
                    lock (st.Lock)
                    {
                        if (cmd == 1003 && b.Length >= 4) Chat(room, c, b);
                        else if (cmd == 1004) Up(room, c);
                        else if (cmd == 1005 && room.Performer == c.PlayerID)
                        {
                            server.Log($"ROOM 1005 room {room.RoomID} player {c.PlayerID}: show over");
                            room.Performer = 0;
                            Advance(room);
                        }
                        else if (cmd == 1006 && b.Length >= 42 && room.Performer == c.PlayerID && !room.Showing) Ready(room, c, b);
                    }
                }
            }
            finally
            {
                if (room != null) lock (st.Lock) Leave(room, c);
            }
        }

        RoomInfo Enter(RoomConn c, byte[] b, int key)
        {
            int nl = Be.R16(b, 0);
            if (nl < 0 || b.Length < 42 + nl) return null;
            string nick = Encoding.UTF8.GetString(b, 2, nl);
            int pid = Be.R32(b, 2 + nl), rid = Be.R32(b, 6 + nl);
            string hash = Encoding.ASCII.GetString(b, 10 + nl, 32);
            if (hash != Server.Md5(key + PrivateKey)) { server.Log($"ROOM 1001 player {pid}: bad hash, closed"); return null; }
            lock (st.Lock)
            {
                if (!st.Rooms.TryGetValue(rid, out var room)) { server.Log($"ROOM 1001 player {pid}: no room {rid}, closed"); return null; }
                c.PlayerID = pid;
                c.Name = st.Get(pid)?.Nickname ?? nick;
                bool again = room.Members.TryGetValue(pid, out var old);
                room.Members[pid] = c;
                if (again) old.Close(); // a reconnect replaces the old connection
                else Others(room, pid, Be.Frame(2101, new Be().I32(pid).ToArray()));
                var others = room.Members.Keys.Where(id => id != pid).ToList();
                var body = new Be().I16(others.Count);
                foreach (var id in others) body.I32(id);
                int index = room.Queue.IndexOf(pid) + 1;
                c.Send(Be.Frame(2001, body.I32(room.Performer).I32(0).I16(index).ToArray()));
                server.Log($"ROOM 1001 player {pid} '{c.Name}' enters room {rid} -> 2001 ({others.Count} other(s), index {index})");
                return room;
            }
        }

        void Leave(RoomInfo room, RoomConn c)
        {
            if (!room.Members.TryGetValue(c.PlayerID, out var cur) || cur != c) return; // replaced by a reconnect
            room.Members.Remove(c.PlayerID);
            room.Queue.Remove(c.PlayerID);
            Others(room, c.PlayerID, Be.Frame(2108, new Be().I32(c.PlayerID).ToArray()));
            server.Log($"ROOM player {c.PlayerID} left room {room.RoomID} -> 2108");
            if (room.Performer == c.PlayerID) { room.Performer = 0; Advance(room); }
        }

        void Chat(RoomInfo room, RoomConn c, byte[] b)
        {
            int n = Math.Max(0, (int)Be.R16(b, 0));
            int at = 2 + 4 * n;
            if (b.Length < at + 2) return;
            int type = Be.R16(b, at);
            string text = Encoding.UTF8.GetString(b, at + 2, b.Length - at - 2);
            var line = new RoomLine { From = c.PlayerID, Type = type, Flag = 0, Content = text, Name = c.Name, Time = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
            room.History.Add(line);
            var name = Encoding.UTF8.GetBytes(line.Name);
            var content = Encoding.UTF8.GetBytes(text);
            if (content.Length > 2042 - 14 - name.Length) content = content.Take(Math.Max(0, 2042 - 14 - name.Length)).ToArray();
            var frame = Be.Frame(2103, new Be().I16(name.Length).Bytes(name).I16(type).I16(0).I32(c.PlayerID).I32((int)line.Time).Bytes(content).ToArray());
            int sent = Others(room, c.PlayerID, frame);
            c.Send(Be.Frame(2003));
            server.Log($"ROOM 1003 room {room.RoomID} player {c.PlayerID}: '{text}' -> 2103 to {sent}, 2003");
        }

        void Up(RoomInfo room, RoomConn c)
        {
            if (room.Performer != c.PlayerID && !room.Queue.Contains(c.PlayerID)) room.Queue.Add(c.PlayerID);
            int index = Math.Max(1, room.Queue.IndexOf(c.PlayerID) + 1);
            c.Send(Be.Frame(2004, new Be().I32(index).ToArray()));
            server.Log($"ROOM 1004 room {room.RoomID} player {c.PlayerID} -> 2004 index {index}");
            Advance(room);
        }

        void Ready(RoomInfo room, RoomConn c, byte[] b)
        {
            room.Showing = true;
            room.PerformerSince = DateTime.UtcNow;
            int gender = Be.R16(b, 40);
            var body = new Be().I32(c.PlayerID).I32(gender);
            for (int i = 0; i < 9; i++) body.I32(Be.R32(b, 4 + 4 * i)); // Face Hair Mustache Hat Glasses Clothes Pants Dress Suit
            c.Send(Be.Frame(2006));
            int sent = Others(room, c.PlayerID, Be.Frame(2106, body.I16(gender).ToArray()));
            server.Log($"ROOM 1006 room {room.RoomID} player {c.PlayerID} ready -> 2006, 2106 to {sent}");
        }

        // Puts the head of the waiting line on the stage when it is free (2005 = your turn)
        void Advance(RoomInfo room)
        {
            while (room.Performer == 0 && room.Queue.Count > 0)
            {
                int pid = room.Queue[0];
                room.Queue.RemoveAt(0);
                if (!room.Members.TryGetValue(pid, out var c)) continue;
                room.Performer = pid;
                room.Showing = false;
                room.PerformerSince = DateTime.UtcNow;
                c.Send(Be.Frame(2005));
                server.Log($"ROOM room {room.RoomID}: player {pid}'s turn -> 2005");
            }
        }

        // Once a second: a performer who does not answer 2005 or never ends the show loses the stage
        public void Tick()
        {
            lock (st.Lock)
                foreach (var room in st.Rooms.Values)
                    if (room.Performer != 0 && (DateTime.UtcNow - room.PerformerSince).TotalSeconds > (room.Showing ? server.ShowTimeout : server.ReadyTimeout))
                    {
                        server.Log($"ROOM room {room.RoomID}: player {room.Performer} timed out");
                        room.Performer = 0;
                        Advance(room);
                    }
        }

        int Others(RoomInfo room, int pid, byte[] frame)
        {
            int n = 0;
            foreach (var m in room.Members.Values.Where(m => m.PlayerID != pid)) { m.Send(frame); n++; }
            return n;
        }
    }
}
