// The Player's commands, what a finger does: show, click, type, drag, touch, key, wait, scene.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
    public const string Help = "commands: show | click NAME | type NAME TEXT | drag NAME DX DY | touch NAME | key K | wait S | scene | quit (NAME#N: the N-th on the screen)";

    // True in the Player: frames keep to 50 a real second. Tests leave it false and run frames as fast as they can.
    public static bool Paced;

    static readonly Dictionary<GameObject, Action> uguiClicks = new Dictionary<GameObject, Action>();
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static long due;

    // A uGUI button wired in the scene (what Button.onClick holds in the Inspector).
    public static void OnClick(GameObject go, Action a)
    {
        foreach (GameObject gone in uguiClicks.Keys.Where(k => k == null).ToList()) uguiClicks.Remove(gone);
        uguiClicks[go] = a;
    }

    // One frame; when paced, waits for its turn.
    public static void Frame()
    {
        EngineHost.Step();
        if (!Paced) return;
        due += 20;
        long now = clock.ElapsedMilliseconds;
        if (due < now - 200) due = now;
        if (due > now) Thread.Sleep((int)(due - now));
    }

    public static void Wait(double seconds)
    {
        for (int i = (int)Math.Round(seconds / 0.02); i > 0; i--) Frame();
    }

    public static string Execute(string line)
    {
        string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        try
        {
            switch (w[0])
            {
                case "show": return Show();
                case "scene": return Application.loadedLevelName;
                case "wait":
                    Wait(w.Length > 1 ? Num(w[1]) : 1);
                    return "";
                case "key":
                    EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    return "";
            }
            if (w.Length < 2 || !new[] { "click", "type", "drag", "touch" }.Contains(w[0])) return Help;
            GameObject go = Find(w[1]);
            if (go == null) return "no active object " + w[1];
            switch (w[0])
            {
                case "click": return Click(go);
                case "type":
                    UIInput input = go.GetComponent<UIInput>();
                    if (input == null) return w[1] + " is not an input";
                    input.value = w.Length > 2 ? w[2] : "";
                    return "";
                case "drag":
                    string[] d = (w.Length > 2 ? w[2] : "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (d.Length < 2) return Help;
                    return Drag(go, new Vector2((float)Num(d[0]), (float)Num(d[1])));
                case "touch":
                    go.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
                    Frame();
                    go.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
                    return "";
            }
            return "";
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            return Help;
        }
    }

    static double Num(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

    static string Click(GameObject go)
    {
        if (uguiClicks.TryGetValue(go, out Action a))
        {
            a();
            return "";
        }
        return NGUIHost.Click(go) ? "" : go.name + " takes no click now";
    }

    // Press, drag in steps of at most 50 units a frame, release.
    static string Drag(GameObject go, Vector2 delta)
    {
        if (!NGUIHost.Press(go, true)) return go.name + " takes no touch now";
        int steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(delta.x), Math.Abs(delta.y)) / 50));
        for (int i = 0; i < steps; i++)
        {
            NGUIHost.Drag(go, new Vector2(delta.x / steps, delta.y / steps));
            Frame();
        }
        NGUIHost.Press(go, false);
        return "";
    }

    // An active object by name or by path (or the end of a path); of several, one on the screen before one off it, then
    // the nearest the middle of the screen (as a finger taps the card in front, not its neighbours), then the first in
    // hierarchy order. NAME#N is the N-th (from 1) of those on the screen, in show's order.
    public static GameObject Find(string name)
    {
        int hash = name.LastIndexOf('#'), n = 0;
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash);
        GameObject found = null;
        foreach (GameObject go in EngineHost.AllObjects())
        {
            if (!go.activeInHierarchy) continue;
            string p = Path(go);
            if (go.name != name && p != name && !p.EndsWith("/" + name)) continue;
            if (n > 0)
            {
                if (OnScreen(go) && --n == 0) return go;
            }
            else if (found == null || Nearer(go, found)) found = go;
        }
        return found;
    }

    static bool Nearer(GameObject a, GameObject b)
    {
        if (OnScreen(a) != OnScreen(b)) return OnScreen(a);
        return Math.Abs(a.transform.position.x) < Math.Abs(b.transform.position.x);
    }

    static bool OnScreen(GameObject go) { return Math.Abs(go.transform.position.x) < 640 && !Clipped(go); }

    public static string Path(GameObject go)
    {
        string p = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent) p = t.name + "/" + p;
        return p;
    }

    // Each active object with a widget, on the screen (panels slid out sit at x = ±650 and beyond).
    public static string Show()
    {
        List<string> lines = new List<string>();
        foreach (GameObject go in EngineHost.AllObjects())
        {
            if (!go.activeInHierarchy || !OnScreen(go)) continue;
            List<string> parts = new List<string>();
            string d = NGUIHost.Describe(go);
            if (d != null) parts.Add(d);
            Text t = go.GetComponent<Text>();
            if (t != null) parts.Add("text \"" + t.text + "\"");
            Image img = go.GetComponent<Image>();
            if (img != null && img.sprite != null) parts.Add("image " + img.sprite.name);
            if (go.GetComponent<Animator>() != null) parts.Add("animator");
            if (uguiClicks.ContainsKey(go)) parts.Add("button");
            if (parts.Count > 0) lines.Add(Path(go) + ": " + string.Join("; ", parts));
        }
        return string.Join("\n", lines);
    }

    // Outside the clip region of the scrolled panel it is in (a window of 640 x 300 around the panel's clip offset).
    static bool Clipped(GameObject go)
    {
        Vector3 p = Vector3.zero;
        for (Transform t = go.transform; t.parent != null; t = t.parent)
        {
            UIPanel panel = t.parent.GetComponent<UIPanel>();
            p = p + t.localPosition;
            if (panel != null && panel.GetComponent<UIScrollView>() != null)
                return Math.Abs(p.x - panel.clipOffset.x) > 320 || Math.Abs(p.y - panel.clipOffset.y) > 150;
        }
        return false;
    }
}
