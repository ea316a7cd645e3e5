// RoomListScene: the room cards sliding past ColliderBox (RoomMoveController), the follow button, the room list, a ChatRoomManager.
using UnityEngine;

public static class RoomListScene
{
    public static void Create()
    {
        Build.Obj("ChatRoomManager").AddComponent<ChatRoomManager>();
        GameObject root = Build.Obj("UI Root");
        Scenes.Camera(root);
        RoomListController rl = Build.Obj("RoomListController", root).AddComponent<RoomListController>();

        // The list first: while it is open its buttons are found before the cards' (it lies on top).
        GameObject list = Build.Panel("ListObject", root);
        StageListController lc = rl.ListModel = list.AddComponent<StageListController>();
        Build.Fields(lc, list, "BackBtn", "CardBtn", "ListParent");
        lc.ListPrefab = Build.Prefab("ListPrefab");
        StageListItem row = lc.ListPrefab.AddComponent<StageListItem>();
        Build.Fields(row, lc.ListPrefab, "HeadTex", "NameLabel", "NumLabel", "IntoBtn", "LikeIcon");
        row.LikeIcon.AddComponent<UISprite>().spriteName = "LikeIcon";

        GameObject cards = Build.Panel("CardObject", root);
        StageCardController sc = rl.CardModel = cards.AddComponent<StageCardController>();
        Build.Fields(sc, cards, "BackBtn", "ListBtn");
        sc.FollowBtn = Build.Obj("FollowBtn", cards, 0, -450);
        Build.Box(sc.FollowBtn, 200, 60);
        sc.FollowBtn.AddComponent<UIButton>();
        sc.FollowBtn.AddComponent<UISprite>();
        Build.Fields(sc, sc.FollowBtn, "FollowLabel", "FollowSprite");

        // The strip of cards, 560 apart; the card lying on ColliderBox (the middle of the screen) drives the follow button.
        RoomMoveController mc = rl.MoveController = sc.CardCtrl = Build.Obj("Cards", cards).AddComponent<RoomMoveController>();
        mc.StageCtrl = sc;
        mc.ColliderBox = Build.Obj("ColliderBox", cards);
        Build.Box(mc.ColliderBox, 100, 100, true);
        mc.CardPrefab = Build.Prefab("CardPrefab");
        Build.Box(mc.CardPrefab, 460, 700, true);
        mc.CardPrefab.AddComponent<Rigidbody>();
        mc.CardPrefab.AddComponent<Animator>();
        Build.Fields(mc.CardPrefab.AddComponent<RoomCardView>(), mc.CardPrefab, "NameLabel", "OnlineLabel", "CardTex", "EnterButton");
    }
}
