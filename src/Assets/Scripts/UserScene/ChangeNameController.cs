/*
 * Lets the player change their nickname. Save first opens a confirm dialog through AppController,
 * and accepting it sends the input's text to the server. On success the name is stored on the
 * local player, and on failure the raw error code is shown. Back slides this panel out to the
 * right and the Playerview panel in from the left, then refreshes that panel's name label from
 * DataManager.
 */
using UnityEngine;

public class ChangeNameController : MonoBehaviour
{
    public Playerview PlayerPanel;
    public UIInput InPutname;
    public GameObject SaveButton;
    public GameObject BackButton;
    void Start()
    {
        AddEvent();
    }
    void AddEvent()
    {
  	    UIEventListener.Get(SaveButton).onClick = OnClickSaveButton;
  	    UIEventListener.Get(BackButton).onClick = OnClickBackButton;
    }
    void OnClickSaveButton(GameObject go)
    {      
        AppController.Instance.ShowConfirmTips("确认修改昵称吗？", SetNewNickName,"确定","取消");
    }
    void SetNewNickName(GameObject go)
    {
        NetworkManager.Instance.SendSetNewName(InPutname.value, SetNewNameSucess, SetNewNameFail);
    }
    void SetNewNameSucess()
    {
        AppController.Instance.ShowTips("你的新名字已经被勉强认可了~");
        AppController.Instance.CloseConfirmTips(BackButton);
        // The local name is only replaced after the server has accepted it, so a failed request
        // leaves the stored name as it was.
        DataManager.player.SetNickname(InPutname.value);
    }
    void SetNewNameFail(short errorcode)
    {
        AppController.Instance.CloseConfirmTips(BackButton);
        AppController.Instance.ShowTips(errorcode.ToString());
    }
    void OnClickBackButton(GameObject go)
    {
        // The slide distance scales with the root's x scale. For example, a root scale of 0.5
        // moves the panel 325 units instead of 650.
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650*transform.root.localScale.x, 0f, 0f), 0.2f);
        AppController.Instance.WaitMoveInPanel(PlayerPanel.gameObject, new Vector3(-650 * transform.root.localScale.x, 0f, 0f), Vector3.zero, 0.2f);
        PlayerPanel.NickName.text = DataManager.player.GetNickname();
    }
}
