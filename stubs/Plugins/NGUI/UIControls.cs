// Stand-in for NGUI's controls (UIInput, UIToggle, UIButton, UIProgressBar, UIScrollBar, UIScrollView, UICenterOnChild).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public static UIInput current;
    public UILabel label;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    string mValue = "";

    // Setting a different value shows it on the label and runs onChange (what typing does).
    public string value
    {
        get { return mValue; }
        set
        {
            value = value ?? "";
            if (mValue == value) return;
            mValue = value;
            if (label != null) label.text = value;
            UIInput prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;
    static readonly List<UIToggle> enabledToggles = new List<UIToggle>();
    // Radio choices: switching a toggle of a group (not 0) on first switches the other toggles of that group off.
    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value) return;
            if (value && group != 0)
                foreach (UIToggle t in enabledToggles.ToArray()) if (t != this && t.group == group) t.value = false;
            mIsActive = value;
            UIToggle prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    void OnClick() { if (enabled) value = !value; }
    void OnEnable() { enabledToggles.Add(this); }
    void OnDisable() { enabledToggles.Remove(this); }
}

public class UIButton : MonoBehaviour
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    bool mEnabled = true;

    // As in NGUI, a disabled button also has its collider disabled, so it takes no touches.
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col != null ? col.enabled : mEnabled;
        }
        set
        {
            mEnabled = value;
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
        }
    }

    void OnClick()
    {
        if (!isEnabled) return;
        UIButton prev = current;
        current = this;
        EventDelegate.Execute(onClick);
        current = prev;
    }
}

public class UIProgressBar : MonoBehaviour
{
    float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set { mValue = value < 0f ? 0f : (value > 1f ? 1f : value); }
    }
}

public class UIScrollBar : UIProgressBar
{
}

// Scrolled content: a drag on the panel (or anything under it) moves the panel's content inside its clip region.
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }
    public Movement movement = Movement.Horizontal;

    internal Vector3 Restrict(Vector3 rel)
    {
        if (movement == Movement.Horizontal) rel.y = 0f;
        if (movement == Movement.Vertical) rel.x = 0f;
        rel.z = 0f;
        return rel;
    }

    public void MoveRelative(Vector3 relative)
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.Shift(Restrict(relative));
        else transform.localPosition = transform.localPosition + Restrict(relative);
    }
}

// Centers a child in the clipping panel above it (at once, where NGUI springs there).
public class UICenterOnChild : MonoBehaviour
{
    public GameObject centeredObject;

    public void CenterOn(Transform target)
    {
        UIPanel panel = GetComponentInParent<UIPanel>();
        if (panel == null || target == null) return;
        Vector3 p = Vector3.zero;
        for (Transform t = target; t != null && t != panel.transform; t = t.parent)
            p = p + t.localPosition;
        Vector3 rel = new Vector3(panel.clipOffset.x - p.x, panel.clipOffset.y - p.y, 0f);
        UIScrollView sv = panel.GetComponent<UIScrollView>();
        panel.Shift(sv != null ? sv.Restrict(rel) : rel);
        centeredObject = target.gameObject;
    }
}
