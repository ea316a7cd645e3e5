// What the scene builders share: objects, widgets, buttons, prefabs, placeholder models, and filling fields by name.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Build
{
    public static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        if (!active) go.SetActive(false);
        return go;
    }

    public static GameObject Panel(string name, GameObject parent, bool active = true)
    {
        GameObject go = Obj(name, parent, 0, 0, active);
        go.AddComponent<UIPanel>();
        return go;
    }

    public static UILabel Label(string name, GameObject parent, string text, float x = 0, float y = 0)
    {
        UILabel l = Obj(name, parent, x, y).AddComponent<UILabel>();
        l.text = text;
        return l;
    }

    public static BoxCollider Box(GameObject go, float w, float h, bool trigger = false)
    {
        BoxCollider b = go.AddComponent<BoxCollider>();
        b.size = new Vector3(w, h, 1);
        b.isTrigger = trigger;
        return b;
    }

    // An NGUI button: collider, UIButton, and a label as its first child.
    public static GameObject Button(string name, GameObject parent, string text = null, float x = 0, float y = 0)
    {
        GameObject go = Obj(name, parent, x, y);
        Box(go, 120, 60);
        go.AddComponent<UIButton>();
        Label("Label", go, text ?? name);
        return go;
    }

    // A uGUI button of MainScene's Canvas: an Image with a Text, whose click the Player sends to the wired method.
    public static GameObject UButton(string name, GameObject parent, string text, Action onClick, float x = 0, float y = 0)
    {
        GameObject go = Obj(name, parent, x, y);
        go.AddComponent<Image>();
        if (text != null) UText(name + "Text", go, text);
        Commands.OnClick(go, onClick);
        return go;
    }

    public static Text UText(string name, GameObject parent, string text, float x = 0, float y = 0)
    {
        Text t = Obj(name, parent, x, y).AddComponent<Text>();
        t.text = text;
        return t;
    }

    public static GameObject Prefab(string name, GameObject parent = null)
    {
        GameObject go = EngineHost.NewPrefab(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go;
    }

    // A blank placeholder model as DataManager reads it: body parts with a SkinnedMeshRenderer and a bone root.
    public static GameObject Model(string name, params Type[] components)
    {
        GameObject m = Prefab(name);
        foreach (string part in new[] { "Face", "Hair", "Mustache", "Hat", "Glasses", "Clothes", "Pants", "Dress" })
            Prefab(part, m).AddComponent<SkinnedMeshRenderer>();
        Prefab(name.Contains("Female") ? "Woman Bip01" : "Man Bip01", m);
        m.AddComponent<Animator>();
        foreach (Type t in components) m.AddComponent(t);
        return m;
    }

    // The report panels (cards, chat, room, settings): SelectReport with its six reasons (Report0..Report5, the index sent,
    // one toggle group) on report, ReportSucess on done; both go back to backPanel.
    public static SelectReport Report(GameObject report, GameObject done, GameObject backPanel)
    {
        SelectReport sr = report.AddComponent<SelectReport>();
        for (int i = 0; i < sr.Reports.Length; i++)
        {
            GameObject t = Obj("Report" + i, report, 0, 300 - 100 * i);
            Box(t, 400, 80);
            sr.Reports[i] = t.AddComponent<UIToggle>();
            sr.Reports[i].group = 1;
        }
        sr.BackBtn = Button("BackBtn", report, "返回", -250, 500);
        sr.BackPanel = backPanel;
        ReportSucess rs = sr.ReportSucessPanel = done.AddComponent<ReportSucess>();
        rs.ReportPanel = sr;
        Label("SucessLabel", done, "举报成功");
        rs.BackBtn = Button("BackBtn", done, "返回", -250, 500);
        rs.FinishBtn = Button("FinishBtn", done, "完成", 0, -300);
        return sr;
    }

    // Creates, under parent, one child per named field of c, named after the field, with what the field's type asks for.
    public static void Fields(Component c, GameObject parent, params string[] names)
    {
        foreach (string n in names)
        {
            FieldInfo f = c.GetType().GetField(n);
            f.SetValue(c, Make(f.FieldType, n, parent));
        }
    }

    // Fills every public field of c still unassigned with such a child (GameObject, Transform or an NGUI/uGUI widget).
    public static void Fill(Component c, GameObject parent)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object v = f.GetValue(c);
            if (v is UnityEngine.Object o ? o != null : v != null) continue;
            object made = Make(f.FieldType, f.Name, parent);
            if (made != null) f.SetValue(c, made);
        }
    }

    static object Make(Type t, string name, GameObject parent)
    {
        if (t == typeof(GameObject))
            return name.Contains("Btn") || name.Contains("Button") ? Button(name, parent) : Obj(name, parent);
        if (t == typeof(Transform)) return Obj(name, parent).transform;
        if (t == typeof(UIInput) || t == typeof(UIToggle) || t == typeof(UIButton))
        {
            GameObject go = Obj(name, parent);
            Box(go, 200, 60);
            return go.AddComponent(t);
        }
        if (t == typeof(UILabel)) return Label(name, parent, "");
        if (t == typeof(UISprite) || t == typeof(UITexture) || t == typeof(UIPanel) || t == typeof(UIScrollBar)
            || t == typeof(Text) || t == typeof(Image) || t == typeof(Animator))
            return Obj(name, parent).AddComponent(t);
        return null;
    }
}
