// MyCardScene: MainPanelController on the camera with its panels (profile, nickname, location, birthday wheel, card preview).
using cn.sharesdk.unity3d;
using UnityEngine;

public static class MyCardScene
{
    public static void Create()
    {
        GameObject root = Build.Obj("UI Root");
        MainPanelController mpc = ShareCamera(root).gameObject.AddComponent<MainPanelController>();

        GameObject main = mpc.MainPanel = Build.Panel("MainPanel", root);
        // Fields makes NGUI buttons for names containing "Button". Every other name gets whatever
        // its field's type asks for in Make.
        Build.Fields(mpc, main, "BackButton", "PreviewButton", "HeadButton", "Model", "Fcoin", "AvatarButton", "VoiceButton", "TageButton", "CardButton");
        mpc.HeadButton.AddComponent<UITexture>();

        // One panel object serves as both OptionPanel and the object of the Playerview that
        // PlayerPanel holds.
        GameObject profile = mpc.OptionPanel = Build.Panel("PlayerPanel", root);
        Playerview pv = mpc.PlayerPanel = profile.AddComponent<Playerview>();
        pv.MainPanel = main;
        Build.Fields(pv, profile, "BackButton", "Head", "NickName", "Gender", "Age", "Star", "Address", "NickNameButton", "AgeButton", "LocationButton");
        // Head gets a 100 x 100 collider, since Make gives its widget types none.
        Build.Box(pv.Head.gameObject, 100, 100);

        // The chained assignment gives MainPanelController and Playerview the same
        // ChangeNameController.
        ChangeNameController cn = mpc.ChangeNamePanel = pv.ChangePanel = Build.Panel("ChangeNamePanel", root).AddComponent<ChangeNameController>();
        cn.PlayerPanel = pv;
        Build.Fields(cn, cn.gameObject, "InPutname", "SaveButton", "BackButton");

        LocationController lc = mpc.LocationPanel = pv.LocationPanel = Build.Panel("LocationPanel", root).AddComponent<LocationController>();
        // LocationController's Location is the same label object as the profile's Address.
        lc.Location = pv.Address;
        lc.ChooseLocationPre = Build.Prefab("ChooseLocationPre");
        lc.ChooseLocationPre.AddComponent<UILabel>();
        Build.Box(lc.ChooseLocationPre, 300, 100);
        lc.ChooseLocationFirstPanel = Build.Panel("ChooseLocationFirstPanel", lc.gameObject);
        lc.ChooseLocationSecondPanel = Build.Panel("ChooseLocationSecondPanel", lc.gameObject);
        lc.ChooseLocationThirdPanel = Build.Panel("ChooseLocationThirdPanel", lc.gameObject);
        Build.Fields(lc, lc.gameObject, "BackButton");

        // LoginScene.Birthday builds the birthday wheel on this new panel.
        pv.ChooseBirthdayPanel = LoginScene.Birthday(Build.Panel("ChooseBirthdayPanel", root));

        // The card: the head flips it, so it sits beside the two sides, not on one of them.
        PreviewCardview card = Build.Panel("CardPanel", root).AddComponent<PreviewCardview>();
        mpc.CardPanel = card.gameObject;
        card.MainPanel = main;
        // FrontParent is created here, and the later call that places widgets under it needs it to
        // exist first.
        Build.Fields(card, card.gameObject, "BackButton", "ShareBtn", "FrontParent", "Head", "FlickerImage");
        Build.Box(card.Head.gameObject, 100, 100);
        card.Head.gameObject.AddComponent<UIButton>();
        // FlickerImage starts fully transparent.
        card.FlickerImage.alpha = 0f;
        Build.Fields(card, card.FrontParent, "ModelParent", "NameLabel", "SexSprite", "FavourLabel", "UnFavourLabel", "FansLabel");
        // BackParent starts inactive, so the card first shows its front fields.
        card.BackParent = Build.Obj("BackParent", card.gameObject, 0, 0, false);
        Build.Fields(card, card.BackParent, "NickNameLabel", "ConstellationLabel", "SexLabel", "AdressLabel");
    }

    // The scene's camera with ShareSDK and ShareController, where OriginController.sendpath looks for them (also the shop's).
    public static Camera ShareCamera(GameObject root)
    {
        // ShareSDK and ShareController go on the camera object itself, which is also what this
        // method returns.
        Camera cam = Scenes.Camera(root);
        cam.gameObject.AddComponent<ShareSDK>();
        cam.gameObject.AddComponent<ShareController>();
        return cam;
    }
}
