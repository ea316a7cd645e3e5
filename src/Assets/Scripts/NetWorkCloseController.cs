/*
 * Only holds references to a label and two button objects; it has no behaviour.
 */
using UnityEngine;

public class NetWorkCloseController : MonoBehaviour {

    public UILabel label;
    public GameObject LeftButton;
    public GameObject RightButton;

}
