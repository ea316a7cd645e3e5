/*
 * Holds the background sprite and label for one system message in the stage.
 */
using UnityEngine;

public class SystemInStage : MonoBehaviour {
    public UISprite BG;
    public UILabel Message;

}
