// LoginScene: the managers kept across scenes, and SigninController with its panels (sign in, register, forgot, sex, data, birthday).
using UnityEngine;

public static class LoginScene
{
    /// <summary>
    /// Builds the login scene. The managers come first, then a UI root with its camera and a
    /// SigninController whose fields are filled panel by panel. Each field is reached by name
    /// through reflection, so a name passed here that the controller lacks makes GetField return
    /// null, and the following SetValue or FieldType call throws.
    /// </summary>
    public static void Create()
    {
        Managers();
        GameObject root = Build.Obj("UI Root");
        Scenes.Camera(root);
        SigninController sc = Build.Obj("SigninController", root).AddComponent<SigninController>();

        GameObject login = Build.Obj("LoginPanel", root);
        sc.LoginPanel = login;
        // The next line relies on SigninButton being a GameObject field. For those, Build.Make
        // picks Build.Button on names containing "Btn" or "Button", and that gives a Label child
        // for GetComponentInChildren to find. A UIButton-typed field would get no label, and the
        // text assignment would throw.
        Build.Fields(sc, login, "UsernameInput", "PasswordInput", "SigninButton", "RegisterBtn", "ForgotBtn", "QQBtn", "WechatBtn");
        sc.SigninButton.GetComponentInChildren<UILabel>().text = "登    录";

        GameObject reg = Panel(sc, root, "RegisterPanel", "RegisterUIPanel");
        Build.Fields(sc, reg, "MobileInput", "GetVCodeBtn", "VCodeInput", "RegPwdInput", "ReadToggle", "ReadAgreementBtn",
            "RegisterNextBtn", "HasAccountBtn", "RegisterBackBtn");
        sc.GetVCodeBtn.GetComponentInChildren<UILabel>().text = "获取验证码";
        // GetComponent<UIButton> finds the UIButton that Build.Button added. The register step's
        // next button starts disabled.
        sc.RegisterNextBtn.GetComponent<UIButton>().isEnabled = false;

        GameObject agree = Panel(sc, root, "AgreementPanel", "AgreementUIPanel");
        Build.Fields(sc, agree, "AgreeementBackBtn");
        Build.Label("Agreement", agree, "用户协议");

        GameObject forgot = Panel(sc, root, "ForgotPanel", "ForgotUIPanel");
        Build.Fields(sc, forgot, "ForgotMobileInput", "ForgotGetVCodeBtn", "ForgotVCodeInput", "ForgotPwdInput", "ForgotNextBtn", "ForgotBackBtn");
        sc.ForgotGetVCodeBtn.GetComponentInChildren<UILabel>().text = "获取验证码";

        GameObject sex = Panel(sc, root, "SexPanel", "SexUIPanel");
        Build.Fields(sc, sex, "MaleBtn", "FemaleBtn", "SexNextBtn");
        foreach (string f in new[] { "MaleSetObject", "MaleUnsetObject", "FemaleSetObject", "FemaleUnsetObject" })
        {
            // The active flag is f.Contains("Unset"), so MaleUnsetObject and FemaleUnsetObject
            // start active and both Set marks start hidden. No sex is shown as chosen at first.
            // Each mark's sprite is named after its field.
            GameObject mark = Build.Obj(f, sex, 0, 0, f.Contains("Unset"));
            mark.AddComponent<UISprite>().spriteName = f;
            sc.GetType().GetField(f).SetValue(sc, mark);
        }
        sc.MaleModel = Build.Obj("MaleModel", sex).transform;
        sc.FemaleModel = Build.Obj("FemaleModel", sex).transform;
        // Each model Transform carries the Animator the controller drives, on the same object.
        sc.StartMaleCtrl = sc.MaleModel.gameObject.AddComponent<Animator>();
        sc.StartFemaleCtrl = sc.FemaleModel.gameObject.AddComponent<Animator>();

        GameObject data = Panel(sc, root, "DataPanel", "DataUIPanel");
        Build.Fields(sc, data, "HeadTex", "GetPhotoBtn", "NickNameInput", "SetAgeButton", "DataBackBtn", "FinishBtn");
        // This UILabel goes on the button object itself, beside the Label child that Build.Button
        // already gave it.
        sc.SetAgeButton.AddComponent<UILabel>().text = "设置年龄";

        GameObject age = Panel(sc, root, "SetAgePanel", "SetAgeUIPanel");
        // The panel's field is given the ChooseBirthday, not the GameObject. Panel's type check
        // leaves that field alone for this reason.
        sc.SetAgePanel = Birthday(age);

        // LoadingPanel is a plain object under the root with no UIPanel. Panel is not used because
        // no UIPanel field goes with it.
        sc.LoadingPanel = Build.Obj("LoadingPanel", root);
        Build.Label("LoadingLabel", sc.LoadingPanel, "加载中...");

        GameObject tip = Build.Obj("NewVersionTip", root);
        sc.NewVersionTip = tip;
        UpdateTex ut = tip.AddComponent<UpdateTex>();
        GameObject pages = Build.Panel("Pages", tip);
        pages.AddComponent<UIScrollView>();
        ut.UIC = Build.Obj("Grid", pages).AddComponent<UICenterOnChild>();
        for (int i = 0; i < 4; i++)
        {
            // Pages are 640 apart (local x 0, 640, 1280, 1920) in a scrolled grid that
            // UICenterOnChild snaps to a child. TexTransForm must already hold at least four
            // slots.
            ut.TexTransForm[i] = Build.Obj("Tex" + i, ut.UIC.gameObject, i * 640);
            ut.TexTransForm[i].AddComponent<UITexture>();
        }
        ut.GOButton = Build.Button("GOButton", tip, "立即体验");
    }

    /// <summary>
    /// Adds a UIPanel object under root. It stores the object into the field called name only when
    /// that field is a GameObject, and it always stores the UIPanel into uiPanelField. Both fields
    /// must exist.
    /// </summary>
    static GameObject Panel(SigninController sc, GameObject root, string name, string uiPanelField)
    {
        GameObject p = Build.Panel(name, root);
        if (sc.GetType().GetField(name).FieldType == typeof(GameObject)) sc.GetType().GetField(name).SetValue(sc, p);
        sc.GetType().GetField(uiPanelField).SetValue(sc, p.GetComponent<UIPanel>());
        return p;
    }

    // The birthday wheel (also in MyCardScene): three scrolled columns of labels, each read by the trigger box in its middle.
    public static ChooseBirthday Birthday(GameObject panel)
    {
        ChooseBirthday cb = panel.AddComponent<ChooseBirthday>();
        cb.LabelPre = Build.Prefab("LabelPre");
        cb.LabelPre.AddComponent<UILabel>();
        // Each label spawned from LabelPre carries a 100 x 40 trigger box, which the column's
        // middle trigger reads.
        Build.Box(cb.LabelPre, 100, 40, true);
        string[] cols = { "Year", "Month", "Day" };
        GameObject wheel = Build.Obj("Wheel", panel);
        wheel.transform.localPosition = new Vector3(0, 0, -10); // apart from the widgets of the panels behind at z = 0
        for (int i = 0; i < 3; i++)
        {
            // Columns sit at x -220, 0 and 220, with their scroll panels raised to y 316.
            float x = -220 + 220 * i;
            GameObject parent = Build.Panel(cols[i] + "Parent", wheel);
            parent.transform.localPosition = new Vector3(x, 316, 0);
            parent.AddComponent<UIScrollView>().movement = UIScrollView.Movement.Vertical;
            GameObject col = Build.Obj("Collider" + cols[i], wheel, x, 0);
            Build.Box(col, 100, 60, true);
            // A kinematic Rigidbody lets the trigger box report overlaps with the label triggers
            // without physics moving it.
            col.AddComponent<Rigidbody>().isKinematic = true;
            // Field names are built from the column name, for example "YearParent" and
            // "ColliderYear".
            cb.GetType().GetField(cols[i] + "Parent").SetValue(cb, parent);
            cb.GetType().GetField("Collider" + cols[i]).SetValue(cb, col.AddComponent<ColliderBirth>());
        }
        Build.Fields(cb, panel, "YearBar", "MonthBar", "DayBar", "EnterButton", "EseButton");
        // Tips starts hidden, and its text and confirm button are made under it.
        cb.Tips = Build.Obj("Tips", panel, 0, 0, false);
        Build.Fields(cb, cb.Tips, "TipText", "TipsEnterButton");
        return cb;
    }

    // The managers, each on its own object: their Awake policies differ (newest or oldest wins, component or object).
    static void Managers()
    {
        // AppController is built first. Its ConfirmBox and TipsLabel are plain children of its
        // object.
        AppControllerObject();
        Build.Obj("OriginController").AddComponent<OriginController>();
        Build.Obj("NetworkManager").AddComponent<NetworkManager>();
        Build.Obj("TCPManager").AddComponent<TCPManager>();

        DataManager dm = Build.Obj("DataManager").AddComponent<DataManager>();
        // Build.Model picks the bone root from the name: "FemaleBase" gets "Woman Bip01", while
        // "StageMale" and every other name without "Female" gets "Man Bip01".
        dm.MaleBase = Build.Model("MaleBase", typeof(PlayerAnimCtrl));
        dm.FemaleBase = Build.Model("FemaleBase", typeof(PlayerAnimCtrl));
        dm.PVPMale = Build.Model("PVPMale", typeof(PlayerAnimCtrl));
        dm.PVPFemale = Build.Model("PVPFemale", typeof(PlayerAnimCtrl));
        dm.MainMale = Build.Model("MainMale", typeof(PlayerAnimCtrl));
        dm.MainFemale = Build.Model("MainFemale", typeof(PlayerAnimCtrl));
        dm.StageMale = Build.Model("StageMale", typeof(AudioSource), typeof(StageAnimEvents), typeof(StageShowClip));
        dm.StageFemale = Build.Model("StageFemale", typeof(AudioSource), typeof(StageAnimEvents), typeof(StageShowClip));
        // Each stage model gets its own new override controller, so the two don't share one.
        dm.StageMale.GetComponent<StageAnimEvents>().OvrCtrl = new AnimatorOverrideController();
        dm.StageFemale.GetComponent<StageAnimEvents>().OvrCtrl = new AnimatorOverrideController();
        dm.NoPersonPre = Build.Prefab("NoPerson");
        Build.Label("NoPersonLabel", dm.NoPersonPre, "还没有人");

        ConfigManager cm = Build.Obj("ConfigManager").AddComponent<ConfigManager>();
        // GetFields() returns public fields only. Each UIAtlas field gets a prefab named after the
        // field, holding an empty UIAtlas.
        foreach (var f in typeof(ConfigManager).GetFields())
            if (f.FieldType == typeof(UIAtlas)) f.SetValue(cm, Build.Prefab(f.Name).AddComponent<UIAtlas>());
    }

    static void AppControllerObject()
    {
        GameObject go = Build.Obj("AppController");
        AppController app = go.AddComponent<AppController>();
        app.TipsLabel = Build.Label("TipsLabel", go, "", 0, -300);
        ConfirmTip box = app.ConfirmBox = Build.Obj("ConfirmBox", go).AddComponent<ConfirmTip>();
        // The buttons and labels are set first because Build.Fill skips fields already assigned.
        // Fill then makes only the remaining ones.
        box.EnterButton = Build.Button("EnterButton", box.gameObject);
        box.EnterLabel = box.EnterButton.GetComponentInChildren<UILabel>();
        box.CancelBtn = Build.Button("CancelBtn", box.gameObject);
        box.CancelLabel = box.CancelBtn.GetComponentInChildren<UILabel>();
        Build.Fill(box, box.gameObject);
        app.TransitionPrefab = Build.Prefab("Transition");
        TransitionController tc = app.TransitionPrefab.AddComponent<TransitionController>();
        // Child is parented under the Transition prefab. Its Animator sits on the same object as
        // TransitionAnimEvents.
        tc.Child = Build.Prefab("Child", app.TransitionPrefab).AddComponent<TransitionAnimEvents>();
        tc.Child.AnimCtrl = tc.Child.gameObject.AddComponent<Animator>();
    }
}
