// The scene registry the Player fills: one builder per scene name.
using UnityEngine;

/// <summary>
/// Scene setup helpers: RegisterAll pairs scene names with their builders, and Camera builds the
/// camera that SystemScene, UserListScene and WallScene use.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Each name is paired with the Create method of the class of the same name, passed as a
    /// delegate, so no scene is built here.
    /// </summary>
    public static void RegisterAll()
    {
        EngineHost.RegisterScene("LoginScene", LoginScene.Create);
        EngineHost.RegisterScene("MainScene", MainScene.Create);
        EngineHost.RegisterScene("MyCardScene", MyCardScene.Create);
        EngineHost.RegisterScene("WallScene", WallScene.Create);
        EngineHost.RegisterScene("SystemScene", SystemScene.Create);
        EngineHost.RegisterScene("UserListScene", UserListScene.Create);
        EngineHost.RegisterScene("ChatScene", ChatScene.Create);
        EngineHost.RegisterScene("ShopScene", ShopScene.Create);
        EngineHost.RegisterScene("RoomListScene", RoomListScene.Create);
        EngineHost.RegisterScene("RoomScene", RoomScene.Create);
        EngineHost.RegisterScene("MessageScene", MessageScene.Create);
    }

    /// <summary>
    /// The MainCamera tag lets Camera.main find this camera, and UICamera is the NGUI component
    /// that turns touches into UI events.
    /// </summary>
    public static Camera Camera(GameObject parent)
    {
        GameObject go = Build.Obj("Camera", parent);
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        go.AddComponent<UICamera>();
        return cam;
    }
}
