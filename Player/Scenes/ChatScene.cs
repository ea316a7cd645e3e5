// ChatScene: ChatController on the camera, the chat bubbles, the action panel (BehaviorView), the options panel and the report panels.
using UnityEngine;

public static class ChatScene
{
    public static void Create()
    {
        GameObject root = Build.Obj("UI Root");
        // ChatController sits on the camera object that Scenes.Camera makes under root.
        ChatController cc = Scenes.Camera(root).gameObject.AddComponent<ChatController>();
        cc.NameLabel = Build.Label("NameLabel", root, "", 0, 500);
        cc.BackButton = Build.Button("BackButton", root, "返回", -250, 500);
        cc.MessageButton = Build.Button("MessageButton", root, "…", 250, 500);
        cc.TipLabel = Build.Label("TipLabel", root, "官方账号", 0, 440);
        cc.MyModelParent = Build.Obj("MyModelParent", root, 150, 250);
        cc.PVPModelParent = Build.Obj("PVPModelParent", root, -150, 250);
        cc.ChatPanel = Build.Panel("ChatPanel", root);
        // The bubbles are prefabs made by Bubble, not children of root, so they are not placed in
        // the scene here.
        cc.RightChatPre = Bubble("RightChatPre", "UIChat_Bubble_Right");
        cc.LeftChatPre = Bubble("LeftChatPre", "UIChat_Bubble_Left");

        cc.InPut = Build.Obj("InPut", root);
        GameObject input = Build.Obj("MessageLabel", cc.InPut, -50, -500);
        Build.Box(input, 400, 60);
        // The input's object is named MessageLabel, so "type MessageLabel TEXT" reaches this
        // UIInput. Its 400 x 60 box gives it a collider.
        cc.MessageLabel = input.AddComponent<UIInput>();
        cc.SendButton = Build.Button("SendButton", cc.InPut, "发送", 220, -500);
        cc.ExpressionButton = Build.Button("ExpressionButton", cc.InPut, "动作", -280, -500);

        // The action panel waits below the input; ExpressionButton brings it up.
        BehaviorView bv = cc.ExpressionPanel = Build.Obj("ExpressionPanel", root, 0, -500).AddComponent<BehaviorView>();
        bv.MainController = cc;
        // CloseBG hangs from root rather than the action panel, and its 640 x 1136 box covers the
        // whole screen.
        bv.CloseBG = Build.Obj("CloseBG", root);
        Build.Box(bv.CloseBG, 640, 1136);
        bv.BehaviorParent = Build.Obj("BehaviorParent", bv.gameObject);
        bv.BehaviorPre = Build.Prefab("BehaviorPre");
        Build.Box(bv.BehaviorPre, 120, 120);
        BehaviorPrefab bp = bv.BehaviorPre.AddComponent<BehaviorPrefab>();
        // Fill makes a child for each unassigned public field of BehaviorPrefab. The next line
        // depends on CDCircle being one of them, so its type must be one Make builds, or it stays
        // null.
        Build.Fill(bp, bv.BehaviorPre);
        bp.CDCircle.gameObject.SetActive(false);

        GameObject options = Build.Obj("MessagePanel", root);
        OptionController oc = cc.MessagePanel = options.AddComponent<OptionController>();
        // Every one of these names contains "Button", so each becomes an NGUI button with a Label
        // child that reads its own name. The lines after this relabel those children or hand them
        // to OptionController.
        Build.Fields(oc, options, "ADDButton", "BlackButton", "ReportButton", "BackButton");
        oc.BackButton.GetComponentInChildren<UILabel>().text = "返回";
        oc.ADDLabel = oc.ADDButton.GetComponentInChildren<UILabel>();
        oc.BlackLaebl = oc.BlackButton.GetComponentInChildren<UILabel>();
        oc.ReportButton.GetComponentInChildren<UILabel>().text = "举报";
        // The options panel is the back panel, so both report panels return to the options.
        oc.ReportPanel = Build.Report(Build.Obj("ReportPanel", root), Build.Obj("ReportSucessPanel", root), options);
        cc.ReportPanel = oc.ReportPanel.gameObject;
        cc.ReportSucessfulPanel = oc.ReportPanel.ReportSucessPanel.gameObject;
        // Fill runs last, so only the fields of ChatController still unassigned after the wiring
        // above get placeholder children.
        Build.Fill(cc, root);
    }

    static GameObject Bubble(string name, string sprite)
    {
        GameObject p = Build.Prefab(name);
        Build.Box(p, 400, 80);
        ChatItemView v = p.AddComponent<ChatItemView>();
        Build.Fill(v, p);
        // Fill must already have made ChatContentBG, which is a UISprite or a UITexture, for its
        // spriteName and height to be set here.
        v.ChatContentBG.spriteName = sprite;
        v.ChatContentBG.height = 60;
        return p;
    }
}
