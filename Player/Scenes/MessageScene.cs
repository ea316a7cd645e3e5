// MessageScene: ContactController on the camera, the message and contact tabs (CommunicationBtn), the conversation rows
// (MessageView), the loading spinner, the friends, stages and blacklist panels (MyFriendController) and a ChatRoomManager.
using System;
using UnityEngine;

public static class MessageScene
{
    public static void Create()
    {
        GameObject root = Build.Obj("UI Root");
        ContactController cc = Scenes.Camera(root).gameObject.AddComponent<ContactController>();
        Build.Obj("ChatRoomManager").AddComponent<ChatRoomManager>(); // a followed stage is entered from here

        GameObject main = cc.MessagePanel = Build.Panel("MessagePanel", root);
        cc.BackBtn = Build.Button("BackBtn", main, "返回", -250, 500);
        cc.HeadTexture = Build.Obj("HeadTexture", main, -100, 500).AddComponent<UITexture>();
        cc.NickNameLabel = Build.Label("NickNameLabel", main, "", 50, 500);
        cc.MessageBtn = Tab("MessageBtn", main, "消息", -150, true);
        cc.ContactBtn = Tab("ContactBtn", main, "联系人", 150, false);

        // The conversations scroll in a clipped window over the top rows (from y 350 down, 366 after a delete moves a row
        // up); a row's DeleteBtn waits past the screen's right edge until the row is dragged left.
        GameObject list = Build.Panel("MessageList", main);
        list.AddComponent<UIScrollView>().movement = UIScrollView.Movement.Vertical;
        cc.MessageParent = Build.Obj("MessageParent", list, 0, -216);
        cc.MessagePrefab = Row("MessagePrefab");
        cc.SystemMessagePrefab = Row("SystemMessagePrefab");
        cc.ScrollBar = Build.Obj("ScrollBar", main, 310, 0).AddComponent<UIScrollBar>();

        cc.ContactParent = Build.Obj("ContactParent", main, 0, 0, false);
        cc.MyFriendsBtn = Contact("MyFriends", "MyFriendsNum", cc.ContactParent, "我的好友", 300, out cc.MyFriendsNum);
        cc.MyStagesBtn = Contact("MyStages", "MyStagesNum", cc.ContactParent, "我关注的舞台", 200, out cc.MyStagesNum);
        cc.MyBlackBtn = Contact("MyBlacks", "MyBlackNum", cc.ContactParent, "黑名单", 100, out cc.MyBlackNum);

        cc.LittleLoadCtrl = Build.Obj("LittleLoad", root, 0, 0, false).AddComponent<LittleLoadController>();
        cc.LittleLoadCtrl.MovingSprite = Build.Obj("MovingSprite", cc.LittleLoadCtrl.gameObject).transform;
        cc.LittleLoadCtrl.MovingSprite.gameObject.AddComponent<UISprite>().spriteName = "UIPublic_Loading";

        cc.MyFriendsPanel = Contacts(root, "MyFriendsPanel", "我的好友", "PlayerInFans", typeof(PlayerInFans));
        cc.MyStagesPanel = Contacts(root, "MyStagesPanel", "我关注的舞台", "PlayerInStage", typeof(PlayerInStage));
        cc.MyBlackListPanel = Contacts(root, "MyBlackListPanel", "黑名单", "PlayerInBlack", typeof(PlayerInBlack));
        cc.MyStagesPanel.GetComponent<MyFriendController>().PlayerPre.GetComponent<PlayerInStage>().IntoBtn.GetComponentInChildren<UILabel>().text = "进入";
        cc.MyBlackListPanel.GetComponent<MyFriendController>().PlayerPre.GetComponent<PlayerInBlack>().DeleteBtn.GetComponentInChildren<UILabel>().text = "移出黑名单";
    }

    // A tab: its title, icon and the selection mark that SetSelect switches.
    static CommunicationBtn Tab(string name, GameObject parent, string title, float x, bool selected)
    {
        GameObject go = Build.Obj(name, parent, x, 420);
        Build.Box(go, 300, 80);
        CommunicationBtn tab = go.AddComponent<CommunicationBtn>();
        Build.Fill(tab, go);
        tab.TitleLabel.text = title;
        tab.Selected.AddComponent<UISprite>().spriteName = "Selected";
        tab.Selected.SetActive(selected);
        tab.UnselectSprite.enabled = !selected;
        return tab;
    }

    static GameObject Row(string name)
    {
        GameObject row = Build.Prefab(name);
        Build.Box(row, 640, 130);
        MessageView view = row.AddComponent<MessageView>();
        Build.Fill(view, row);
        view.DeleteBtn.transform.localPosition = new Vector3(380, 0, 0);
        view.DeleteBtn.GetComponentInChildren<UILabel>().text = "删除";
        Build.Label("ServiceLabel", view.isService, "官方");
        return row;
    }

    // A contacts button, named as ClickContactsBtn expects, with its count.
    static GameObject Contact(string name, string countName, GameObject parent, string text, float y, out UILabel count)
    {
        GameObject b = Build.Button(name, parent, text, 0, y);
        count = Build.Label(countName, b, "0", 250, 0);
        return b;
    }

    // A contacts panel (MyFriendController) with its row prefab, which carries the row component and a collider.
    static GameObject Contacts(GameObject root, string name, string title, string row, Type kind)
    {
        GameObject panel = Build.Panel(name, root);
        MyFriendController fc = panel.AddComponent<MyFriendController>();
        Build.Label("Title", panel, title, 0, 500);
        fc.BackBtn = Build.Button("BackBtn", panel, "返回", -250, 500);
        fc.PlayerParent = Build.Obj("PlayerParent", panel);
        fc.PlayerPre = Build.Prefab(row);
        Build.Box(fc.PlayerPre, 600, 130);
        Build.Fill(fc.PlayerPre.AddComponent(kind), fc.PlayerPre);
        return panel;
    }
}
