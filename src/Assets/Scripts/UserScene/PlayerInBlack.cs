/*
 * One row in the blocked-player list. Delete sends a follow request with mode 2 for this row's
 * player. On success the row is removed, the rows below slide up by one row height, and the block
 * counter on the main camera's ContactController drops by one. On error the message mapped to the
 * error code is shown.
 */
using UnityEngine;

public class PlayerInBlack : MonoBehaviour
{
    public UITexture HeadTex;
    public UILabel NameLabel;
    public UISprite SexSprite;
    public UILabel AgeLabel;
    public UILabel ConstellationLabel;
    public UILabel FansNumLabel;
    public GameObject DeleteBtn;
    public UserCardData _Data;

    void Start()
    {
        UIEventListener.Get(DeleteBtn).onClick = ShiftOutBlack ;
    }

    //解除拉黑
    void ShiftOutBlack(GameObject go)
    {
        NetworkManager.Instance.SendFollow(DeleteBlack, ErrorCallBack, _Data.player.GetPlayerID(), 2);
    }

    void DeleteBlack()
    {
        // Destroy only takes effect at the end of the frame, so this object's transform and parent
        // can still be read below.
        Destroy(gameObject);
        foreach (Transform item in transform.parent)
        {
            if (item.localPosition.y < transform.localPosition.y)
            {
                // Only rows lower than this one move up, by 145 units scaled by the root's y
                // scale, which closes the gap.
                iTween.MoveAdd(item.gameObject, new Vector3(0, 145*transform.root.localScale.y, 0), 0.1f);
            }
        }

        int _blackNum = int.Parse(Camera.main.GetComponent<ContactController>().MyBlackNum.text);
        // The check stops the counter from going below zero.
        if (_blackNum >= 1)
        {
            Camera.main.GetComponent<ContactController>().MyBlackNum.text = (_blackNum - 1).ToString();
        }
    }

    #region 网络回调

    private void ErrorCallBack(short Errorcode)
    {
        AppController.Instance.ShowTips(ConfigManager.Instance.ErrorDictionary[Errorcode]);
    }

    #endregion
}
