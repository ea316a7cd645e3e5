// MainScene: the uGUI Canvas with MainSceneUI (buttons wired to its public methods), the buildings, the mascot and the road marks.
using UnityEngine;
using UnityEngine.UI;

public static class MainScene
{
    public static void Create()
    {
        // The Canvas below is a separate root object, not under UI Root.
        GameObject root = Build.Obj("UI Root");
        Scenes.Camera(root);
        MainSceneController mc = Build.Obj("MainSceneController", root).AddComponent<MainSceneController>();

        GameObject canvas = Build.Obj("Canvas");
        MainSceneUI ui = Build.Obj("MainSceneUI", canvas).AddComponent<MainSceneUI>();
        GameObject c = ui.gameObject;
        ui.MainController = mc;
        mc.SceneUI = ui;
        ui.Goldtex = Build.UText("Goldtex", c, "0", 0, 500);
        // Sprite makes an 8 x 8 placeholder whose name is what Commands.Show reports as "image
        // NAME".
        ui.CloseRedBag = Sprite("CloseRedBag");
        ui.OpenRedBag = Sprite("OpenRedBag");
        // A null text means no Text child. The click goes through Commands.OnClick to ui.ClickRed.
        ui.RedBagIcon = Build.UButton("RedBagIcon", c, null, ui.ClickRed, 250, 500).GetComponent<Image>();
        ui.Effect = Build.Obj("Effect", ui.RedBagIcon.gameObject);
        ui.Effect.AddComponent<Image>().sprite = Sprite("RedBagEffect");
        ui.Effect.AddComponent<RedBagEffect>();
        ui.NewMessage = Build.Obj("NewMessage", c, -250, -400, false);
        ui.NewMessage.AddComponent<Image>().sprite = Sprite("NewMessage");

        Build.UButton("MessageBtn", c, "消息", ui.ClickMessage, -250, -450);
        Build.UButton("OptionBtn", c, "设置", ui.ClickOption, -150, -450);
        Build.UButton("FindBtn", c, "找人", ui.ClickFindButton, -50, -450);
        Build.UButton("ShopBtn", c, "形象", ui.OnClickShopButton, 50, -450);
        Build.UButton("StageBtn", c, "舞台", ui.OnClickStageButton, 150, -450);
        Build.UButton("ChatWallBtn", c, "聊天墙", ui.OnClickChatWallButton, 250, -450);

        // The red packet popups and the mask behind them; a tap on the mask closes them.
        ui.Col = Build.UButton("Col", c, null, mc.ClosePopup, 0, 0);
        // The mask is registered for clicks before it is hidden. Commands.Find skips inactive
        // objects, so "click Col" finds it only while the popups show it.
        ui.Col.SetActive(false);
        ui.CanGetMoney = Build.Obj("CanGetMoney", c, 0, 0, false);
        ui.GetMoneyText = Build.UText("GetMoneyText", ui.CanGetMoney, "");
        ui.CantGetMoney = Build.Obj("CantGetMoney", c, 0, 0, false);
        Build.UText("CantGetMoneyText", ui.CantGetMoney, "今天的红包已经领过了，明天再来吧");

        // Road marks: spawned by MainSceneController under MarkParent.
        mc.MarkParent = Build.Obj("MarkParent", root);
        mc.MarkPrefab = Mark("MarkPrefab", typeof(MouseDown));
        mc.CantMarkPrefab = Mark("CantMarkPrefab", typeof(CantMouseDown));

        // Buildings: the collider child is named after its DirectionDic key; the parent is what iTween scales.
        GameObject town = Build.Obj("Town");
        int i = 0;
        foreach (string key in mc.DirectionDic.Keys)
        {
            // A key such as "Build2" gives parent "Building2". The x step is -250, -150, and so
            // on, in the dictionary's enumeration order.
            GameObject b = Build.Obj(key.Replace("Build", "Building"), town, -250 + 100 * i++, 200);
            GameObject col = Build.Obj(key, b);
            Build.Box(col, 80, 80);
            col.AddComponent<MianSceneBuild>().MainController = mc;
        }

        GameObject qie = Build.Obj("QieNiang", town, 0, -100);
        Build.Box(qie, 60, 120);
        qie.AddComponent<Animator>();
        QieNiangController q = qie.AddComponent<QieNiangController>();
        q.QieCtr = new AnimatorOverrideController();
        // The speech label hangs under UI Root, not under QieNiang.
        q.Speak = Build.Label("Speak", root, "", 0, 0);
    }

    static GameObject Mark(string name, System.Type kind)
    {
        // Both mark prefabs share sprite "Pass1" and differ only by the click component passed in.
        GameObject p = Build.Prefab(name);
        p.AddComponent<UISprite>().spriteName = "Pass1";
        p.AddComponent(kind);
        return p;
    }

    static Sprite Sprite(string name)
    {
        // The texture is a fresh 8 x 8 one. The rect covers all of it, with the pivot at its
        // corner.
        Sprite s = UnityEngine.Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
        s.name = name;
        return s;
    }
}
