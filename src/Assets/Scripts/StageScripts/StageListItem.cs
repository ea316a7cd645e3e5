/*
 * References for one room row, plus the ChatRoom it shows.
 */
using UnityEngine;

public class StageListItem : MonoBehaviour 
{
    public UITexture HeadTex;
    public UILabel NameLabel;
    public UILabel NumLabel;
    public GameObject IntoBtn;
    public GameObject LikeIcon;
    public ChatRoom Room;
}
