// WallScene: the chat wall. ChatWallManager (its socket), ChatWallController with the countdown, the input, the flying
// label prefabs (DelteWallChat), the end panel and NetWorkCloseController's lost-connection box.
using UnityEngine;

public static class WallScene
{
    public static void Create()
    {
        GameObject root = Build.Obj("UI Root");
        Scenes.Camera(root);
        Build.Obj("ChatWallManager").AddComponent<ChatWallManager>();
        ChatWallController wc = Build.Obj("ChatWallController", root).AddComponent<ChatWallController>();
        wc.TitleLabel = Build.Label("TitleLabel", root, "聊天墙", 0, 520);
        wc.BackButton = Build.Button("BackButton", root, "返回", -260, 520);
        wc.OnlineNum = Build.Label("OnlineNum", root, "", 240, 520);

        // Shown until the wall opens: the countdown to its opening.
        wc.noperson = Build.Obj("noperson", root);
        Build.Label("NoPersonLabel", wc.noperson, "聊天墙还没有开放，距离开放还有", 0, 60);
        Build.Fields(wc, wc.noperson, "Hours", "Minutes", "Seconds");
        wc.Minutes.transform.localPosition = new Vector3(-80, 0, 0);
        wc.Seconds.transform.localPosition = new Vector3(80, 0, 0);
        wc.Hours.transform.localPosition = new Vector3(-160, 0, 0);

        // Until the server's first answer; holds the closing countdown the controller clones at the end.
        wc.BGWhite = Build.Obj("BGWhite", root);
        wc.BGWhite.AddComponent<UISprite>().spriteName = "BGWhite";
        wc.TimekeepingLabel = Build.Label("TimekeepingLabel", wc.BGWhite, "10");

        wc.PreParent = Build.Panel("PreParent", root);
        wc.labelpre = new UILabel[3];
        for (int i = 0; i < 3; i++)
        {
            wc.labelpre[i] = Build.Prefab("labelpre" + i).AddComponent<UILabel>();
            wc.labelpre[i].fontSize = 24 + 6 * i;
            wc.labelpre[i].gameObject.AddComponent<DelteWallChat>();
        }

        wc.InputMenu = Build.Obj("InputMenu", root);
        Build.Fields(wc, wc.InputMenu, "MessageValue", "SendMessageButton");
        wc.MessageValue.transform.localPosition = new Vector3(-60, -500, 0);
        wc.SendMessageButton.transform.localPosition = new Vector3(240, -500, 0);
        wc.SendMessageButton.GetComponentInChildren<UILabel>().text = "发送";

        wc.TxTPanel = Build.Obj("TxTPanel", root, 0, 0, false);
        wc.TxtLabel = Build.Label("TxtLabel", wc.TxTPanel, "本期聊天墙已结束，下期再见");
        wc.ExitButton = Build.Button("ExitButton", wc.TxTPanel, "离开", 0, -100);

        wc.NetClose = Build.Obj("NetClose", root, 0, 0, false).AddComponent<NetWorkCloseController>();
        wc.NetClose.label = Build.Label("label", wc.NetClose.gameObject, "网络连接已中断");
        wc.NetClose.LeftButton = Build.Button("LeftButton", wc.NetClose.gameObject, "返回", -120, -100);
        wc.NetClose.RightButton = Build.Button("RightButton", wc.NetClose.gameObject, "重新连接", 120, -100);
        root.transform.localScale = Vector3.one * (2f / Screen.height); // NGUI's UIRoot: world y -1..1 is the screen's height
    }
}
