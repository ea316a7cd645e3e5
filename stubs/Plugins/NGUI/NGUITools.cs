// Stand-in for NGUI's static helpers NGUITools, UICamera.mainCamera and NGUIDebug.
using UnityEngine;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject("GameObject");
        Attach(parent, go);
        return go;
    }

    // Instantiates the prefab under parent with localPosition zero, identity rotation and localScale one.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        Attach(parent, go);
        return go;
    }

    static void Attach(GameObject parent, GameObject go)
    {
        if (go == null || parent == null) return;
        Transform t = go.transform;
        // Unlike NGUI, the child keeps its own layer instead of taking the parent's layer.
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }

    public static T AddMissingComponent<T>(GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        return comp;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }
}

public class UICamera : MonoBehaviour
{
    /// <summary>
    /// Returns Camera.main in this stub, whereas NGUI returns the camera of its UI event handler.
    /// </summary>
    public static Camera mainCamera { get { return Camera.main; } }
}

public static class NGUIDebug
{
    public static void Log(params object[] objs)
    {
        Debug.Log(string.Join(" ", objs));
    }
}
