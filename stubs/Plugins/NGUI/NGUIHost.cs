// Host-side stand-in for NGUI's UICamera touch handling: lets the Player tap, press and drag objects and describe widgets.
using System.Collections.Generic;
using UnityEngine;

public static class NGUIHost
{
    // NGUI only touches active objects whose collider is on; a disabled UIButton has its collider off.
    public static bool CanTouch(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) return false;
        Collider col = go.GetComponent<Collider>();
        return col == null || col.enabled;
    }

    // A tap: OnClick to every script on the object (UIEventListener, UIToggle, UIButton, project scripts).
    public static bool Click(GameObject go)
    {
        if (!CanTouch(go)) return false;
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        return true;
    }

    public static bool Press(GameObject go, bool pressed)
    {
        if (!CanTouch(go)) return false;
        go.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
        return true;
    }

    // OnDrag to the object, then the nearest UIScrollView on it or above it moves its content by delta (panel units).
    public static bool Drag(GameObject go, Vector2 delta)
    {
        if (!CanTouch(go)) return false;
        go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
        UIScrollView sv = go.GetComponentInParent<UIScrollView>();
        if (sv != null) sv.MoveRelative(new Vector3(delta.x, delta.y, 0f));
        return true;
    }

    // A short text for the Player's `show`, or null when the object has no widget or touch handler.
    public static string Describe(GameObject go)
    {
        if (go == null) return null;
        List<string> parts = new List<string>();
        UILabel label = go.GetComponent<UILabel>();
        if (label != null) parts.Add("label \"" + label.text + "\"");
        UIInput input = go.GetComponent<UIInput>();
        if (input != null) parts.Add("input \"" + input.value + "\"");
        UISprite sprite = go.GetComponent<UISprite>();
        if (sprite != null) parts.Add("sprite " + (sprite.spriteName ?? "(none)"));
        UITexture tex = go.GetComponent<UITexture>();
        if (tex != null) parts.Add("texture " + (tex.mainTexture != null ? tex.mainTexture.name : "(none)"));
        UIToggle toggle = go.GetComponent<UIToggle>();
        if (toggle != null) parts.Add("toggle " + (toggle.value ? "on" : "off"));
        UIButton button = go.GetComponent<UIButton>();
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (button != null || (listener != null && (listener.onClick != null || listener.onPress != null || listener.onDrag != null)))
            parts.Add((button != null ? "button" : "clickable") + (CanTouch(go) ? "" : " disabled"));
        return parts.Count == 0 ? null : string.Join("; ", parts);
    }
}
