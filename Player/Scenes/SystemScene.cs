// SystemScene: SystemController with the main view and its panels (account and binding, notices, help, about, report).
using UnityEngine;

/// <summary>
/// Create builds the settings screen under a new UI Root and links its panels both to
/// SystemController and to each other.
/// </summary>
public static class SystemScene
{
    public static void Create()
    {
        GameObject root = Build.Obj("UI Root");
        Scenes.Camera(root);
        SystemController sc = Build.Obj("SystemController", root).AddComponent<SystemController>();

        // The main view: its buttons are named after the PanelDictionary keys they open.
        MainView main = sc.MainPanel = Build.Obj("MainPanel", root).AddComponent<MainView>();
        // The six buttons step down from y 300 in 100-unit steps to -100; only Exit breaks the
        // pattern, at -300.
        main.AccountButton = Build.Button("Account", main.gameObject, "账号管理", 0, 300);
        main.NewMessageButton = Build.Button("NewMessage", main.gameObject, "新消息通知", 0, 200);
        main.HelpButton = Build.Button("Help", main.gameObject, "帮助与反馈", 0, 100);
        main.AboutButton = Build.Button("About", main.gameObject, "关于", 0, 0);
        main.DeleteMessageButton = Build.Button("DeleteMessageButton", main.gameObject, "清除聊天记录", 0, -100);
        main.ExitButton = Build.Button("ExitButton", main.gameObject, "退出登录", 0, -300);

        AccountView account = sc.AccountPanel = Build.Obj("AccountPanel", root).AddComponent<AccountView>();
        Build.Fields(account, account.gameObject, "BackButton", "ExitBtn");
        // The three binding rows sit at y 200, 100 and 0, each with its state label taken from its
        // button.
        account.PhoneLabel = Bindable("Phone", account.gameObject, 200);
        account.QQLabel = Bindable("QQ", account.gameObject, 100);
        account.WeChatLabel = Bindable("WeChat", account.gameObject, 0);
        // BindedPhone is a label inside BindedPhoneBG, which is built inactive at y 250.
        account.BindedPhone = Build.Label("BindedPhone", Build.Obj("BindedPhoneBG", account.gameObject, 0, 250, false), "");

        BindingController bind = Build.Obj("BindPanel", root).AddComponent<BindingController>();
        sc.BindPanel = bind.gameObject;
        // SystemController keeps the bind panel's GameObject, AccountView keeps the
        // BindingController itself, and the binding controller keeps the account view's
        // GameObject.
        account.BindPanel = bind;
        bind.AccountView = account.gameObject;
        Build.Fields(bind, bind.gameObject, "PhoneNumInput", "GetVCodeBtn", "VcodeInput", "SetPassword", "NextBtn", "BackBtn");
        // GetVCodeLabel is the caption inside GetVCodeBtn, which Build.Fields created just above.
        // The button starts disabled, and NGUIHost.CanTouch refuses disabled buttons.
        bind.GetVCodeLabel = bind.GetVCodeBtn.GetComponentInChildren<UILabel>();
        bind.GetVCodeLabel.text = "获取验证码";
        bind.GetVCodeBtn.GetComponent<UIButton>().isEnabled = false;
        // SetPassword is given a newly built child label as its label.
        bind.SetPassword.label = Build.Label("Label", bind.SetPassword.gameObject, "设置一个新密码");

        BindFinish finish = Build.Obj("BindSucessPanel", root).AddComponent<BindFinish>();
        sc.BindSucessPanel = finish.gameObject;
        // A single BindFinish is shared by the account view and the binding controller.
        account.BindSucessPanel = bind.BindSucessPanel = finish;
        finish._AccountView = account;
        Build.Fields(finish, finish.gameObject, "InfoLabel", "FinishBtn");

        // Notices: each switch slides on its own row.
        NewMessageView notice = sc.NewMessagePanel = Build.Obj("NewMessagePanel", root).AddComponent<NewMessageView>();
        Build.Fields(notice, notice.gameObject, "BackButton");
        // The voice and shake rows sit at x -500, at y 100 and 0.
        GameObject voice = Build.Obj("VoiceRow", notice.gameObject, -500, 100), shake = Build.Obj("ShakeRow", notice.gameObject, -500, 0);
        Build.Fields(notice, voice, "VoiceSprite", "VoiceBtn");
        Build.Fields(notice, shake, "ShakeSprite", "ShakeBtn");

        sc.HelpPanel = Build.Obj("HelpPanel", root);
        // Input, SubmitBtn and HelpBackBtn are fields of SystemController itself, placed under
        // HelpPanel, a plain GameObject with no view component.
        Build.Fields(sc, sc.HelpPanel, "Input", "SubmitBtn", "HelpBackBtn");

        sc.AboutPanel = Build.Obj("AboutPanel", root).AddComponent<AboutView>();
        Build.Fields(sc.AboutPanel, sc.AboutPanel.gameObject, "BackButton", "ServiceAgreementBtn", "ReportBtn");
        // A second AboutView that has only a BackButton, with the version label added below.
        sc.AboutTalvoTo = Build.Obj("AboutTalvoTo", root).AddComponent<AboutView>();
        Build.Fields(sc.AboutTalvoTo, sc.AboutTalvoTo.gameObject, "BackButton");
        Build.Label("Version", sc.AboutTalvoTo.gameObject, "TalvoTo 1.0");

        // The third argument is the about panel; UserListScene passes the card object in that
        // position. ReportSucess is read back from the returned report's ReportSucessPanel field.
        sc.ReportPanel = Build.Report(Build.Obj("ReportPanel", root), Build.Obj("ReportSucessPanel", root), sc.AboutPanel.gameObject);
        sc.ReportSucess = sc.ReportPanel.ReportSucessPanel;

        // The top bar's Back (to MainScene), after the panels, so a shown panel's own BackButton is found first.
        Build.Fields(sc, root, "BackButton");
    }

    // A bind button with its state label as its child.
    static UILabel Bindable(string name, GameObject parent, float y)
    {
        // The button's caption label becomes the state label: it starts as the "not bound" caption
        // and is renamed, e.g. to PhoneLabel, while the button keeps the name Phone.
        UILabel l = Build.Button(name, parent, "未绑定", 0, y).GetComponentInChildren<UILabel>();
        l.name = name + "Label";
        return l;
    }
}
