// Each test's world: a fresh engine with the Player's scene builders and commands, and a GameServer on free ports.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One per test: a fresh engine and a fresh server. Tests must not run in parallel, because the
/// engine state is static.
/// </summary>
public sealed class Harness : IDisposable
{
    public readonly Server Server;
    public readonly string Data;
    readonly string res;

    public Harness()
    {
        // Ports of 0 leave the choice of free ports to the system; Log discards unless a test sets
        // it.
        Server = new Server(0, 0, 0, 0) { Log = _ => { } };
        Server.Start();
        // The data folder outlives Start and is only deleted in Dispose.
        Data = Directory.CreateTempSubdirectory("talvoto-data").FullName;
        res = Directory.CreateTempSubdirectory("talvoto-res").FullName;
        // Points the client's HTTP, push, room and wall connections at this server's ports.
        File.WriteAllText(Path.Combine(res, "ServerAddress.xml"),
            $"<Root><Server HttpUrl=\"http://127.0.0.1:{Server.HttpPort}/\" PushHost=\"127.0.0.1\" PushPort=\"{Server.PushPort}\" " +
            $"RoomHost=\"127.0.0.1\" RoomPort=\"{Server.RoomPort}\" WallHost=\"127.0.0.1\" WallPort=\"{Server.WallPort}\" /></Root>");
        Start();
    }

    // A start of the app: nothing is left but the data folder (PlayerPrefs and files).
    public void Start()
    {
        // Reset comes first, then the paths are set and the static fields that outlive the reset
        // are cleared, before any scene loads.
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Data;
        EngineHost.ResourcesOverridePath = res;
        AppController.NetworkReady = false;
        AppController.LastLevelName = "";
        DataManager.player = null;
        ContactController.MessageList.Clear();
        Scenes.RegisterAll();
        EngineHost.LoadScene("LoginScene");
        Wait(1.2); // the loading panel's second, after which SigninController tries its auto sign-in

    }

    public string Do(string command) { return Commands.Execute(command); }

    public void Wait(double seconds) { Commands.Wait(seconds); }

    // Runs frames until the condition holds; the server answers in real time, so frames leave it a moment.
    public void Until(Func<bool> condition, string what, double realSeconds = 10)
    {
        Stopwatch sw = Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.Elapsed.TotalSeconds > realSeconds) Assert.Fail("timed out waiting for " + what + "\n" + Commands.Show());
            Commands.Frame();
            Thread.Sleep(1);
        }
    }

    public string Scene { get { return Application.loadedLevelName; } }

    /// <summary>
    /// Null while the tips label is hidden.
    /// </summary>
    public string Tip { get { UILabel l = AppController.Instance.TipsLabel; return l.gameObject.activeInHierarchy ? l.text : null; } }

    public GameObject Find(string name) { return Commands.Find(name); }

    /// <summary>
    /// The object must exist and its name must appear in the screen dump.
    /// </summary>
    public bool Shown(string name) { return Find(name) != null && Commands.Show().Contains(name); }

    public T Get<T>(string name) where T : Component { GameObject go = Find(name); return go == null ? null : go.GetComponent<T>(); }

    public int Code(string phone) { lock (Server.State.Lock) return int.Parse(Server.State.Codes[phone].Code); }

    public bool HasCode(string phone) { lock (Server.State.Lock) return Server.State.Codes.ContainsKey(phone); }

    public void SignIn(string phone = "13300000001", string password = "123456")
    {
        Do("click GOButton");
        Do("type UsernameInput " + phone);
        Do("type PasswordInput " + password);
        Do("click SigninButton");
        Until(() => Scene == "MainScene" && Find("Goldtex") != null, "MainScene");
        Wait(0.1);
    }

    // Register panel up to the sex panel with a fresh number.
    public void ToSexPanel(string phone, string password = "654321")
    {
        Do("click GOButton");
        Do("click RegisterBtn");
        Wait(0.5);
        Do("type MobileInput " + phone);
        Do("click GetVCodeBtn");
        Until(() => HasCode(phone) && PlayerPrefs.HasKey("VCode"), "103");
        Wait(0.1);
        Do("type VCodeInput " + Code(phone));
        Do("type RegPwdInput " + password);
        Do("click ReadToggle");
        Do("click RegisterNextBtn");
        Wait(0.5);
    }

    public void ToDataPanel(string phone, bool female = false)
    {
        ToSexPanel(phone);
        Do(female ? "click FemaleBtn" : "click MaleBtn");
        Do("click SexNextBtn");
        Do("click ConfirmBox/EnterButton");
        Wait(0.5);
    }

    // Scrolls a birthday column ("Year", "Month", "Day") until the label with this text sits on its collider.
    public void Pick(string column, string text)
    {
        GameObject col = Find("Collider" + column);
        foreach (Transform t in Find(column + "Parent").transform)
            if (t.GetComponent<UILabel>().text == text)
            {
                // The drag is the collider's y minus the label's y, cut to an int.
                Do("drag " + column + "Parent 0 " + (int)(col.transform.position.y - t.position.y));
                return;
            }
        Assert.Fail("no " + column + " " + text);
    }

    // Whole years from a birthday to today (one fewer while this year's birthday is still to come).
    public static int Age(int year, int month, int day) { return DateTime.Today.Year - year - ((DateTime.Today.Month, DateTime.Today.Day).CompareTo((month, day)) < 0 ? 1 : 0); }

    public void Dispose()
    {
        EngineHost.Reset();
        Server.Stop();
        // A folder that cannot be deleted does not fail the test.
        try { Directory.Delete(Data, true); Directory.Delete(res, true); } catch (IOException) { }
    }
}
