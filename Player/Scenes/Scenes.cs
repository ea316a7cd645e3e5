// The scene registry the Player fills: one builder per scene name; the scenes of later issues are placeholders for now.
using UnityEngine;

public static class Scenes
{
    public static readonly string[] Later =
    {
        "RoomListScene",
        "ShopScene", "RoomScene",
    };

    public static void RegisterAll()
    {
        EngineHost.RegisterScene("LoginScene", LoginScene.Create);
        EngineHost.RegisterScene("MainScene", MainScene.Create);
        EngineHost.RegisterScene("MyCardScene", MyCardScene.Create);
        EngineHost.RegisterScene("WallScene", WallScene.Create);
        EngineHost.RegisterScene("SystemScene", SystemScene.Create);
        EngineHost.RegisterScene("UserListScene", UserListScene.Create);
        EngineHost.RegisterScene("ChatScene", ChatScene.Create);
        EngineHost.RegisterScene("MessageScene", MessageScene.Create);
        foreach (string name in Later)
        {
            string n = name;
            EngineHost.RegisterScene(n, () => Placeholder(n));
        }
    }

    // A camera and the scene's name, so a way into the scene lands somewhere visible.
    static void Placeholder(string name)
    {
        GameObject root = Build.Obj("UI Root");
        Camera(root);
        Build.Label("SceneName", root, name);
    }

    public static Camera Camera(GameObject parent)
    {
        GameObject go = Build.Obj("Camera", parent);
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        go.AddComponent<UICamera>();
        return cam;
    }
}
