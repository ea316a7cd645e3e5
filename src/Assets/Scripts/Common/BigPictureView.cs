/*
 * Holds inspector-set references to the texture and background object for a large picture view.
 */
using UnityEngine;
using UnityEngine.UI;

public class BigPictureView : MonoBehaviour {
    public UITexture Pic;
    public GameObject PicBG;
}
