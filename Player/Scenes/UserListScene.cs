// UserListScene: TalvoToController on the camera, the card strip (CardListController), the list (ListController), the search panel and the report panels.
using UnityEngine;

/// <summary>
/// Create builds the find-people screen; the card, list and search controllers each get their own
/// root object and are all stored on the camera's TalvoToController.
/// </summary>
public static class UserListScene
{
    public static void Create()
    {
        GameObject root = Build.Obj("UI Root");
        // TalvoToController goes on the camera object returned by Scenes.Camera.
        TalvoToController tc = Scenes.Camera(root).gameObject.AddComponent<TalvoToController>();
        Build.Obj("ChatRoomManager").AddComponent<ChatRoomManager>(); // Back from a stage member's card enters the room again

        GameObject cards = Build.Obj("CardObject", root);
        CardListController cl = tc.CardModel = cards.AddComponent<CardListController>();
        cl.UserCardPrefab = Build.Prefab("UserCard");
        UserCard uc = cl.UserCardPrefab.AddComponent<UserCard>();
        // The card prefab is sized 500 by 700 before Build.Fill creates its children; the next
        // line relies on Fill having created ReportBtn with a child label.
        Build.Box(cl.UserCardPrefab, 500, 700);
        Build.Fill(uc, cl.UserCardPrefab);
        uc.ReportBtn.GetComponentInChildren<UILabel>().text = "举报";
        // The screen's clip region around the strip: only the card in the middle is on screen. Its scroll view takes no
        // sideways drags (the cards move themselves).
        GameObject clip = Build.Panel("CardClip", cards);
        clip.AddComponent<UIScrollView>().movement = UIScrollView.Movement.Vertical;
        // UserCardParent sits inside the clip panel; UserCard.OnDrag shifts this object's x by
        // each drag delta.
        cl.UserCardParent = Build.Panel("UserCardParent", clip);
        cl.TitleLabel = Build.Label("TitleLabel", cards, "", 0, 500);
        cl.BackBtn = Build.Button("BackBtn", cards, "返回", -250, 500);
        cl.ListBtn = Build.Button("ListBtn", cards, "列表", 150, 500);
        cl.SearchBtn = Build.Button("SearchBtn", cards, "搜索", 250, 500);
        // FollowBtn is a plain object with a box and a sprite rather than a Build.Button, so
        // FollowSprite (the add icon) and FollowLabel are separate children of it.
        GameObject follow = Build.Obj("FollowBtn", cards, -150, -450);
        Build.Box(follow, 200, 80);
        follow.AddComponent<UISprite>();
        cl.FollowSprite = Build.Obj("FollowSprite", follow).AddComponent<UISprite>();
        cl.FollowSprite.spriteName = "UIPublic_Icon_Add";
        cl.FollowLabel = Build.Label("FollowLabel", follow, "");
        // _SayHiBtn stores the UIButton component, not the GameObject.
        cl._SayHiBtn = Build.Button("SayHiBtn", cards, "打招呼", 150, -450).GetComponent<UIButton>();
        cl.ChangeBtn = Build.Button("ChangeBtn", cards, "换一批", 458, 300);
        // ChangeSprite is the Transform of a child of ChangeBtn; ChangeLabel starts with the
        // refreshing caption.
        cl.ChangeSprite = Build.Obj("ChangeSprite", cl.ChangeBtn).transform;
        cl.ChangeLabel = Build.Label("ChangeLabel", cl.ChangeBtn, "刷新中");
        Build.Fill(cl, cards);

        GameObject list = Build.Obj("ListObject", root);
        ListController lc = tc.ListModel = list.AddComponent<ListController>();
        lc.UserListPrefab = Build.Prefab("UserList");
        Build.Box(lc.UserListPrefab, 600, 130);
        Build.Fill(lc.UserListPrefab.AddComponent<UserList>(), lc.UserListPrefab);
        // The row parent is nested two panels deep, inside ListView.
        lc.UserListParent = Build.Panel("UserListParent", Build.Panel("ListView", list));
        lc.LoadMore = Build.Obj("LoadMore", list);
        lc.LoadMoreBtn = Build.Button("LoadMoreBtn", lc.LoadMore, "加载更多");
        // NoMore holds the label's GameObject, not the UILabel.
        lc.NoMore = Build.Label("NoMore", lc.LoadMore, "没有更多了").gameObject;
        lc.BackBtn = Build.Button("BackBtn", list, "返回", -250, 500);
        lc.CardBtn = Build.Button("CardBtn", list, "卡片", 150, 500);
        lc.SearchBtn = Build.Button("SearchBtn", list, "搜索", 250, 500);

        GameObject search = Build.Obj("SearchObject", root);
        SearchController sc = tc.SearchModel = search.AddComponent<SearchController>();
        sc.ConfirmBtn = Build.Button("ConfirmBtn", search, "搜索", 250, 400);
        sc.SearchBackBtn = Build.Button("SearchBackBtn", search, "返回", -250, 500);
        // A name row is a UILabel on a 400 by 60 box; SearchController sets its text and its click
        // handler.
        sc.NamePrefab = Build.Prefab("NamePrefab");
        sc.NamePrefab.AddComponent<UILabel>();
        Build.Box(sc.NamePrefab, 400, 60);
        Build.Fill(sc, search);
        // NameParent exists only after Build.Fill. It is moved to y 300, and
        // SearchController.ShowNames stacks rows below it 80 units apart.
        sc.NameParent.transform.localPosition = new Vector3(0, 300, 0);

        tc.ChangeModelSprite = Build.Obj("ChangeModelSprite", root).AddComponent<UISprite>();
        // The card object is the third argument here, the position where SystemScene passes its
        // about panel.
        tc.ReportPanel = Build.Report(Build.Obj("ReportPanel", root), Build.Obj("ReportSucessPanel", root), cards);
        tc.ReportSucessPanel = tc.ReportPanel.ReportSucessPanel;
    }
}
