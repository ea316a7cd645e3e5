/*
 * Holds the head, picture, background, loading indicator and URL for one picture message.
 */
using UnityEngine;

public class PicInStage : MonoBehaviour {
    public UITexture Head;
    public UISprite HeadCircle;
    public UISprite PicBG;
    public UITexture Pic;
    public GameObject Loading;
    public string Url;
    public bool isTrue = true;
}
