// Jobs B1-B3: start, push channel, scene change.
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void B1_StartOpensLoginSceneWithManagersKeptAcrossScenes()
    {
        using Harness h = new Harness();
        Assert.Equal("LoginScene", h.Scene);
        Assert.True(AppController.NetworkReady);
        Assert.Equal($"http://127.0.0.1:{h.Server.HttpPort}/", NetworkManager.ServerIP);
        Assert.Equal(h.Server.PushPort, TCPManager.m_ServerPort);
        Assert.Equal(h.Server.RoomPort, AppController.Instance.RoomPort);
        Assert.True(ConfigManager.Instance.ItemInfoDictionary.ContainsKey(4001));
        Assert.NotEmpty(ConfigManager.Instance.ErrorDictionary);
        Object[] managers = { AppController.Instance, OriginController.Instance, NetworkManager.Instance, TCPManager.TcpInstance, DataManager.Instance, ConfigManager.Instance };
        Assert.All(managers, m => Assert.True(m != null));

        h.SignIn();
        Assert.Equal(managers, new Object[] { AppController.Instance, OriginController.Instance, NetworkManager.Instance, TCPManager.TcpInstance, DataManager.Instance, ConfigManager.Instance });
        Assert.All(managers, m => Assert.True(m != null));
    }

    [Fact]
    public void B2_PushMakesTheClientFetchAndStoreNewMessages()
    {
        using Harness h = new Harness();
        h.SignIn();
        h.Until(() => h.Server.PushOnline().Contains(10001), "push handshake");
        Assert.False(h.Shown("NewMessage"));

        lock (h.Server.State.Lock)
            h.Server.State.Chats.Add(new ChatItem { FromID = 10002, ToID = 10001, Content = "hello", Name = "小红", HeadID = "", SendTime = "2024-01-01 10:00:00" });
        h.Server.PushTo(10001);

        h.Until(() => h.Shown("NewMessage"), "NewMessage mark");
        Assert.Equal("hello", AppController.Instance.CheckChatList(10001, 10002).Single().Content);
        lock (h.Server.State.Lock) Assert.True(h.Server.State.Chats.Single().Fetched);
    }

    [Fact]
    public void B3_LoadLevelKeepsTheLastSceneAndShowsTheTransition()
    {
        using Harness h = new Harness();
        h.SignIn();
        Assert.Equal("LoginScene", AppController.LastLevelName);

        h.Do("click StageBtn");
        h.Wait(0.1);
        Assert.NotNull(GameObject.Find("Transition(Clone)"));
        h.Until(() => h.Scene == "RoomListScene" && GameObject.Find("Transition(Clone)") == null, "RoomListScene");
        Assert.Equal("MainScene", AppController.LastLevelName);
        Assert.Equal("RoomListScene", AppController.NextLevelName);

        AppController.LoadLevel("MainScene");
        h.Wait(0.1);
        Assert.Equal("MainScene", h.Scene);
        Assert.Equal("RoomListScene", AppController.LastLevelName);
    }
}
