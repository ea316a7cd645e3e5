/*
 * Holds the widget references and UserCardData for one fan-list row, with no behaviour of its own.
 */
using UnityEngine;

public class PlayerInFans : MonoBehaviour
{
    public UITexture HeadTex;
    public UILabel NameLabel;
    public UISprite SexSprite;
    public UILabel AgeLabel;
    public UILabel ConstellationLabel;
    public UILabel FansNumLabel;
    public GameObject VoiceBtn;
    public UserCardData _Data;
}
