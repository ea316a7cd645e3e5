/*
 * Shows the player's profile from DataManager.player and lets them edit it. The nickname button
 * slides in the rename panel, prefilled with the current name. The age button hands SetAge to the
 * birthday chooser and slides it in. The location button slides in the location panel. Tapping the
 * head opens the system photo picker on Android or iOS. Back returns to the main panel, sends the
 * player info to the server and reloads the main panel's head image.
 */
using UnityEngine;

public class Playerview : MonoBehaviour
{
    public delegate void ReturnVoid(int syear, int smonth, int sday);
    public GameObject MainPanel;
    public GameObject BackButton;
    public UITexture Head;
    public UILabel NickName;
    public UILabel Gender;
    public UILabel Age;
    public UILabel Star;
    public UILabel Address;

    public GameObject NickNameButton;
    public GameObject AgeButton;
    public GameObject LocationButton;

    public ChangeNameController ChangePanel ;
    public LocationController LocationPanel;
    public ChooseBirthday ChooseBirthdayPanel;

    void Start()
    {
        AddEvent();
        Init();
    }

    public void Init()
    {
        AppController.Instance.LoadTexture(Head, DataManager.player.GetHeadID(), 0, DataManager.player.GetGender());
        NickName.text = DataManager.player.GetNickname();
        Gender.text = DataManager.player.IsMale() ? "男" : "女";
        Age.text = DataManager.player.GetAge().ToString();
        AppController.Instance.LoadTexture(Head, DataManager.player.GetHeadID(), 0, DataManager.player.GetGender());
        Star.text = AppController.Instance.ConstellationDic[DataManager.player.GetConstellation()];
        Address.text = DataManager.player.GetLocation();
    }

    void AddEvent()
    {
        UIEventListener.Get(BackButton).onClick = OnClickBackButton;
        UIEventListener.Get(NickNameButton).onClick = OnClickNickNameButton;
        UIEventListener.Get(AgeButton).onClick = OnClickAgeButton;
        UIEventListener.Get(LocationButton).onClick = OnClickLocationButton;
        UIEventListener.Get(Head.gameObject).onClick = ChangeHead;
    }

    void OnClickNickNameButton(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0f, 0f), 0.2f);
        AppController.Instance.WaitMoveInPanel(ChangePanel.gameObject, new Vector3(650 , 0f, 0f), Vector3.zero, 0.2f);
        // The input is filled after the slide starts, so the rename panel opens showing the
        // current name rather than the last text typed.
        ChangePanel.InPutname.value = DataManager.player.GetNickname();
    }
    private void SetAge(int _setyear, int _setmonth, int _setday)
    {
        // The birthday is stored first so that GetAge and GetConstellation reflect the new date.
        DataManager.player.SetBirthday(_setyear, _setmonth, _setday);
        Age.text = DataManager.player.GetAge().ToString();
        Star.text = AppController.Instance.ConstellationDic[DataManager.player.GetConstellation()];
        return;
    }
    void OnClickAgeButton(GameObject go)
    {
        // SetAge is handed over before the chooser appears, so the chosen date updates this
        // panel's labels.
        ChooseBirthdayPanel.ReturnVoid(SetAge);
        AppController.Instance.WaitMoveInPanel(ChooseBirthdayPanel.gameObject, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
    }
    void OnClickLocationButton(GameObject go)
    {
        AppController.Instance.WaitMoveInPanel(LocationPanel.gameObject, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
    }
    void OnClickBackButton(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(-650 * transform.localScale.x, 0, 0), 0.2f);
        AppController.Instance.WaitMoveInPanel(MainPanel, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
        // Both callbacks are null, so no success or error result is handled here.
        NetworkManager.Instance.SendPlayerInfo(null, null);
        // The main panel's head button is reached through the MainPanelController on the UI
        // camera, so a head changed here also shows there.
        AppController.Instance.LoadTexture(UICamera.mainCamera.GetComponent<MainPanelController>().HeadButton.GetComponent<UITexture>(), DataManager.player.GetHeadID(), 0, DataManager.player.GetGender());
    }

    void ChangeHead(GameObject go)
    {
        // The target texture and this object's name are stored on OriginController before the
        // native picker is called.
        OriginController.Instance.CustomHeadTex = Head;
        OriginController.Instance.setGameObjectName(name, true);
        // On any platform other than Android or iPhone, tapping the head does nothing beyond
        // storing these values.
        if (Application.platform == RuntimePlatform.Android)
        {
            OriginController.Instance.jo.Call("callSystemPhoto", true);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            callIOS.callSystemPhoto();
        }
    }
}
