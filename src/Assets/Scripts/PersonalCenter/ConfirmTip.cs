/*
 * Holds inspector-set references to the labels, buttons and texture of a confirmation prompt.
 */
using UnityEngine;

public class ConfirmTip : MonoBehaviour {
    public UILabel EnterLabel;
    public UILabel CancelLabel;
    public UILabel NoticeLabel;
    public GameObject EnterButton;
    public GameObject CancelBtn;
    public UITexture ConfirmTex;
}
