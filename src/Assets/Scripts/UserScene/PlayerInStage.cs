/*
 * Shows one chat room as a list row. Room must be set before Init, which writes the name, the
 * online/maximum count such as "3/20", and the room's head image.
 */
using UnityEngine;

public class PlayerInStage : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel CountLabel;
    public GameObject IntoBtn;
    public UITexture HeadTex;
    public ChatRoom Room;

    public void Init()
    {
        NameLabel.text = Room.Name;
        CountLabel.text = Room.Online + "/" + Room.MaxLimit;
        AppController.Instance.LoadTexture(HeadTex, Room.RoomHeadID, 1, 1);
    }
}
