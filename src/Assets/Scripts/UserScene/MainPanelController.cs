/*
 * Runs the user scene's main panel. On start it wires the button handlers, shows the coin count,
 * spawns an avatar model matching the player's gender with a rotate controller and loaded avatar
 * items, and loads the head image. A moment later it hides the option, card, rename, location and
 * birthday panels and sets panel depths. Head and Preview slide this panel out to the left and
 * bring in the options or card panel from the right. Back and Avatar load other scenes, and the
 * voice, sticker and card buttons only show a tip.
 */
using UnityEngine;

public class MainPanelController : MonoBehaviour 
{
    public GameObject BackButton;
    public GameObject PreviewButton;
    public GameObject HeadButton;

    public GameObject Model;

    public UILabel Fcoin;

    public GameObject AvatarButton;
    public GameObject VoiceButton;
    public GameObject TageButton;
    public GameObject CardButton;

    public GameObject MainPanel;
    public GameObject OptionPanel;
    public GameObject CardPanel;
    public ChangeNameController ChangeNamePanel;
    public LocationController LocationPanel;
    public Playerview PlayerPanel;
	void Start () 
	{
        AddEvent();
        // Init is called by name after 0.01 seconds instead of directly. The panels it hides are
        // therefore still active when Unity calls their own Start methods, which it only does for
        // active objects.
        Invoke("Init", 0.01f);
        InitPlayer();
	}

    void Init()
    {
        OptionPanel.SetActive(false);
        CardPanel.SetActive(false);
        ChangeNamePanel.gameObject.SetActive(false);
        LocationPanel.gameObject.SetActive(false);
        PlayerPanel.ChooseBirthdayPanel.gameObject.SetActive(false);
        MainPanel.GetComponent<UIPanel>().depth = 1;
        // A depth of 5 against the main panel's 1 draws the birthday chooser above the main panel
        // when it slides in.
        PlayerPanel.ChooseBirthdayPanel.GetComponent<UIPanel>().depth = 5;
    }

    void InitPlayer()
    {
        Fcoin.text = DataManager.player.GetFCoin().ToString();
        // A gender value of 1 picks MaleBase, and any other value picks FemaleBase. The model is
        // parented under Model.
        GameObject _model = NGUITools.AddChild(Model, DataManager.player.GetGender() == 1 ? DataManager.Instance.MaleBase : DataManager.Instance.FemaleBase);
        NGUITools.AddMissingComponent<PlayerRotateController>(_model);
        DataManager.Instance.LoadAvatar(_model);
        AppController.Instance.LoadTexture(HeadButton.GetComponent<UITexture>(), DataManager.player.GetHeadID(), 0, DataManager.player.GetGender());
    }
	void AddEvent () 
	{
  	    UIEventListener.Get(BackButton).onClick = ClickBackButton;
  	    UIEventListener.Get(HeadButton).onClick = ClickHeadButton;
  	    UIEventListener.Get(PreviewButton).onClick= ClickPreviewButton;
        UIEventListener.Get(AvatarButton).onClick = ClickAvatarButton;
        UIEventListener.Get(VoiceButton).onClick = ClickVoiceButton;
        UIEventListener.Get(TageButton).onClick = ClickStickerButton;
        UIEventListener.Get(CardButton).onClick = ClickCardButton;
	}
    void ClickHeadButton(GameObject go)
    {
        // The outgoing end point scales with the root's x scale, while the incoming panel always
        // starts at a fixed 650.
        AppController.Instance.WaitMoveOutPanel(MainPanel, new Vector3(0, 0, 0), new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.2f);
        AppController.Instance.WaitMoveInPanel(OptionPanel, new Vector3(650 , 0, 0), Vector3.zero, 0.2f);
    }
    void ClickBackButton(GameObject go)
    {
        AppController.LoadLevel("MainScene");
    }
    void ClickPreviewButton(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(MainPanel, new Vector3(0, 0, 0), new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.2f);
        AppController.Instance.WaitMoveInPanel(CardPanel, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
    }
    void ClickAvatarButton(GameObject go)
    {
        // The static shop type is set before the scene change, because this object does not
        // survive the load.
        MainShopController.Type = ShopType.Avatar;
        AppController.LoadLevel("ShopScene");
    }
    void ClickVoiceButton(GameObject go)
    {
        // The tip is placed at a fixed spot low on the screen. This message is shared by all three
        // unopened features.
        AppController.Instance.ShowTips("暂未开放_(:з」∠)_", new Vector3(0, -350, -800));
    }
    void ClickStickerButton(GameObject go)
    {
        AppController.Instance.ShowTips("暂未开放_(:з」∠)_", new Vector3(0, -350, -800));
    }
    void ClickCardButton(GameObject go)
    {
        AppController.Instance.ShowTips("暂未开放_(:з」∠)_", new Vector3(0, -350, -800));
    }
}
