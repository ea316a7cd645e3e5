// Stand-in for NGUI's widgets and containers (UIWidget, UILabel, UIBasicSprite, UISprite, UITexture, UIAtlas, UIPanel): they only keep their state.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = new Color(1f, 1f, 1f, 1f);
    public int width = 100;
    public int height = 100;
    public int depth;

    public float alpha
    {
        get { return color.a; }
        set { Color c = color; c.a = value; color = c; }
    }

    public Vector2 localSize { get { return new Vector2(width, height); } }
}

public class UILabel : UIWidget
{
    string mText = "";
    public int fontSize = 16;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }
}

public class UIBasicSprite : UIWidget
{
    public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
    public UIAtlas atlas;
    public string spriteName;
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
}

public class UIAtlas : MonoBehaviour
{
}

public class UIPanel : MonoBehaviour
{
    public int depth;
    /// <summary>
    /// Any value is kept here, while NGUI's UIPanel.alpha clamps to 0..1.
    /// </summary>
    public float alpha = 1f;
    public Vector2 clipOffset;

    // Moves the panel by rel and its clip region back by rel, so the content appears moved inside the clip.
    internal void Shift(Vector3 rel)
    {
        transform.localPosition = transform.localPosition + rel;
        clipOffset = new Vector2(clipOffset.x - rel.x, clipOffset.y - rel.y);
    }
}
