// Stand-in for the game's push TCP server: key 2007, login 1001, heartbeat, 1003 → 2005 to the recipients.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace GameServer
{
    class Push
    {
        const string PrivateKey = "PRIVATE_KEY_PLACEHOLDER";
        readonly Server server;
        readonly Dictionary<int, List<Conn>> live = new Dictionary<int, List<Conn>>(); // logged-in connections by player

        public Push(Server s) { server = s; }

        public static void Serve(Server server, Socket s) => server.Push.Run(new Conn(s));

        // Players with at least one live push connection
        public int[] Online() { lock (live) return live.Where(kv => kv.Value.Count > 0).Select(kv => kv.Key).ToArray(); }

        void Run(Conn c)
        {
            int key = Random.Shared.Next(1, int.MaxValue);
            c.Send(Be.Frame(2007, new Be().I32(key).ToArray()));
            try
            {
                while (Be.Read(c.Socket, out int cmd, out byte[] body))
                {
                    switch (cmd)
                    {
                        case 1001 when body.Length >= 36:
                        {
                            int id = Be.R32(body, 0);
                            string hash = Encoding.ASCII.GetString(body, 4, 32);
                            if (hash != Server.Md5(key + PrivateKey))
                            {
                                server.Log($"PUSH 1001 player {id}: bad hash, closed");
                                return;
                            }
                            c.PlayerID = id;
                            lock (live) { if (!live.ContainsKey(id)) live[id] = new List<Conn>(); live[id].Add(c); }
                            c.Send(Be.Frame(2001));
                            server.Log($"PUSH 1001 player {id} logged in -> 2001");
                            lock (server.State.Lock) if (server.State.Chats.Any(m => m.FromID == 0 && m.ToID == id && !m.Fetched)) c.Send(Be.Frame(2006)); // queued while away
                            break;
                        }
                        case 1002:
                            c.Send(Be.Frame(2002));
                            server.Log($"PUSH 1002 player {c.PlayerID} -> 2002");
                            break;
                        case 1003: // private message sent: tell the recipients to fetch (209)
                        case 1004: // system message: same, with 2006
                        {
                            if (c.PlayerID == 0 || body.Length < 2) break;
                            var ids = new List<int>();
                            for (int i = 0; i < Be.R16(body, 0) && 2 + 4 * i + 4 <= body.Length; i++) ids.Add(Be.R32(body, 2 + 4 * i));
                            int n = Notify(ids, cmd == 1003 ? 2005 : 2006);
                            c.Send(Be.Frame(cmd == 1003 ? 2003 : 2004));
                            server.Log($"PUSH {cmd} player {c.PlayerID} to [{string.Join(",", ids)}] -> {(cmd == 1003 ? 2005 : 2006)} on {n} connection(s)");
                            break;
                        }
                    }
                }
            }
            finally
            {
                lock (live) if (live.TryGetValue(c.PlayerID, out var l)) l.Remove(c);
            }
        }

        // Sends an empty `cmd` frame to every live connection of the players; returns how many got it
        public int Notify(IEnumerable<int> players, int cmd)
        {
            var to = new List<Conn>();
            lock (live) foreach (var id in players) if (live.TryGetValue(id, out var l)) to.AddRange(l);
            foreach (var c in to) c.Send(Be.Frame(cmd));
            return to.Count;
        }
    }
}
