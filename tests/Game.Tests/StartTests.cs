// Start, push channel, scene change.
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test opens its own Harness. Start is expected to connect the client to that harness's HTTP,
/// push and room ports.
/// </summary>
public class StartTests
{
    [Fact]
    public void StartOpensLoginSceneWithManagersKeptAcrossScenes()
    {
        using Harness h = new Harness();
        Assert.Equal("LoginScene", h.Scene);
        Assert.True(AppController.NetworkReady);
        Assert.Equal($"http://127.0.0.1:{h.Server.HttpPort}/", NetworkManager.ServerIP);
        Assert.Equal(h.Server.PushPort, TCPManager.m_ServerPort);
        Assert.Equal(h.Server.RoomPort, AppController.Instance.RoomPort);
        Assert.True(ConfigManager.Instance.ItemInfoDictionary.ContainsKey(4001));
        Assert.NotEmpty(ConfigManager.Instance.ErrorDictionary);
        // Object here is UnityEngine.Object.
        Object[] managers = { AppController.Instance, OriginController.Instance, NetworkManager.Instance, TCPManager.TcpInstance, DataManager.Instance, ConfigManager.Instance };
        // m != null uses Unity's overloaded equality, so a destroyed manager counts as null.
        // Assert.NotNull would not catch that.
        Assert.All(managers, m => Assert.True(m != null));

        h.SignIn();
        // After the scene change the singletons are the very same instances, not new ones.
        Assert.Equal(managers, new Object[] { AppController.Instance, OriginController.Instance, NetworkManager.Instance, TCPManager.TcpInstance, DataManager.Instance, ConfigManager.Instance });
        Assert.All(managers, m => Assert.True(m != null));
    }

    [Fact]
    public void PushMakesTheClientFetchAndStoreNewMessages()
    {
        using Harness h = new Harness();
        h.SignIn();
        // PushOnline lists the player IDs that have completed the push handshake.
        h.Until(() => h.Server.PushOnline().Contains(10001), "push handshake");
        Assert.False(h.Shown("NewMessage"));

        lock (h.Server.State.Lock)
            h.Server.State.Chats.Add(new ChatItem { FromID = 10002, ToID = 10001, Content = "hello", Name = "小红", HeadID = "", SendTime = "2024-01-01 10:00:00" });
        // The chat is stored first and then pushed. The client must fetch it itself, which sets
        // Fetched, and only then does the NewMessage mark show.
        h.Server.PushTo(10001);

        h.Until(() => h.Shown("NewMessage"), "NewMessage mark");
        Assert.Equal("hello", AppController.Instance.CheckChatList(10001, 10002).Single().Content);
        lock (h.Server.State.Lock) Assert.True(h.Server.State.Chats.Single().Fetched);
    }

    [Fact]
    public void LoadLevelKeepsTheLastSceneAndShowsTheTransition()
    {
        using Harness h = new Harness();
        h.SignIn();
        // After signing in, the scene that was left, LoginScene, is recorded as the last level.
        Assert.Equal("LoginScene", AppController.LastLevelName);

        h.Do("click StageBtn");
        h.Wait(0.1);
        Assert.NotNull(GameObject.Find("Transition(Clone)"));
        // The transition overlay exists while the next scene loads and is gone once RoomListScene
        // is in.
        h.Until(() => h.Scene == "RoomListScene" && GameObject.Find("Transition(Clone)") == null, "RoomListScene");
        Assert.Equal("MainScene", AppController.LastLevelName);
        Assert.Equal("RoomListScene", AppController.NextLevelName);

        // Calling LoadLevel directly also moves the current scene into LastLevelName.
        AppController.LoadLevel("MainScene");
        h.Wait(0.1);
        Assert.Equal("MainScene", h.Scene);
        Assert.Equal("RoomListScene", AppController.LastLevelName);
    }

    [Fact]
    public void PushRetriesAfterAnUnresolvableHost()
    {
        using Harness h = new Harness();
        // A .invalid host never resolves, so the first push connection fails. The host is restored
        // during the sleep, so a later retry reaches the server.
        TCPManager.m_ServerHost = "nohost.invalid";
        h.SignIn();
        Thread.Sleep(500);
        TCPManager.m_ServerHost = "127.0.0.1";
        h.Until(() => h.Server.PushOnline().Contains(10001), "push handshake on the next try");
    }

    [Fact]
    public void PushKeySplitAcrossTwoReadsStillLogsIn()
    {
        using Harness h = new Harness();
        TcpListener fake = new TcpListener(IPAddress.Loopback, 0);
        fake.Start();
        // Pointing the push port at a listener the test owns lets the test act as the server byte
        // by byte.
        TCPManager.m_ServerPort = ((IPEndPoint)fake.LocalEndpoint).Port;
        h.SignIn();
        using Socket c = fake.AcceptSocket();
        fake.Stop();
        c.ReceiveTimeout = 5000;
        byte[] key = { 0, 1, 0x07, 0xD7, 0, 4, 0, 0, 0x04, 0xD2 }; // 2007, key 1234
        // The 10-byte key message is sent as 8 bytes and then 2 bytes, 100 ms apart, so the client
        // has to join partial reads.
        c.Send(key[..8]);
        Thread.Sleep(100);
        c.Send(key[8..]);
        byte[] login = new byte[42];
        // Receive may return fewer bytes than asked for, so the loop reads until all 42 bytes have
        // arrived.
        for (int got = 0; got < login.Length;) got += c.Receive(login, got, login.Length - got, SocketFlags.None);
        Assert.Equal(new byte[] { 0x03, 0xE9, 0, 36, 0, 0, 0x27, 0x11 }, login[2..10]); // 1001, player 10001
        // The last 32 bytes, 10 + 32 = 42, must be the lowercase hex MD5 of the key digits
        // followed by the fixed text.
        Assert.Equal(System.Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes("1234PRIVATE_KEY_PLACEHOLDER"))).ToLowerInvariant(), Encoding.ASCII.GetString(login, 10, 32));
    }
}
