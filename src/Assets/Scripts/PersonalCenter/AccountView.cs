/*
 * Shows which account kinds (phone, QQ, WeChat) are already bound and starts binding for the
 * others. Start takes each label's parent object as its button, hooks its click, and SetBtn marks
 * every kind listed in AppController.Instance.Bind as bound. Phone binding slides this view out
 * and BindPanel in. QQ and WeChat binding record the kind in Platform and start a native login,
 * whose result comes back through thirdloginSuccess or thirdloginFail. A successful login then
 * sends a bind request, and its callback shows the success panel and adds the kind to Bind.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class AccountView : MonoBehaviour {

    const string Binded = "已绑定";

    public BindingController BindPanel;

    public GameObject BackButton;
    public GameObject ExitBtn;
    public UILabel PhoneLabel;
    public UILabel QQLabel;
    public UILabel WeChatLabel;

    /// <summary>
    /// Each of these is the parent of its label, so the UIButton must sit on the object directly
    /// above the label.
    /// </summary>
    GameObject Phone;
    GameObject QQ;
    GameObject WeChat;
    UIButton _Phone;
    UIButton _QQ;
    UIButton _WeChat;

    public UILabel BindedPhone;
    public BindFinish BindSucessPanel;

    /// <summary>
    /// Written by BindThirdParty and read later by the native callbacks and BindThirdSucess, so a
    /// second tap before the reply arrives overwrites the kind being bound.
    /// </summary>
    int Platform;

    void Start () {
        Phone = PhoneLabel.transform.parent.gameObject;
        QQ = QQLabel.transform.parent.gameObject;
        WeChat = WeChatLabel.transform.parent.gameObject;
        _Phone = Phone.GetComponent<UIButton>();
        _QQ = QQ.GetComponent<UIButton>();
        _WeChat = WeChat.GetComponent<UIButton>();
        UIEventListener.Get(Phone).onClick = BindPhone;
        UIEventListener.Get(QQ).onClick = BindThirdParty;
        UIEventListener.Get(WeChat).onClick = BindThirdParty;
        
        SetBtn();
    }

    /// <summary>
    /// Only marks entries as bound and never re-enables a button, so calling it again after Bind
    /// grows just adds more bound marks.
    /// </summary>
    public void SetBtn() {
        foreach (int i in AppController.Instance.Bind) {
            switch (i) {
                case (int)ThirdParty.Phone:
                    PhoneLabel.text = Binded;
                    _Phone.isEnabled = false;
                    BindedPhone.text = AppController.Instance.PhoneNum;
                    BindedPhone.transform.parent.gameObject.SetActive(true);
                    break;
                case (int)ThirdParty.QQ:
                    QQLabel.text = Binded;
                    _QQ.isEnabled = false;
                    break;
                case (int)ThirdParty.WeChat:
                    WeChatLabel.text = Binded;
                    _WeChat.isEnabled = false;
                    break;
                default:
                    Debug.LogError("NoThisPlatform.");
                    break;
            }
        }
    }

    void BindPhone(GameObject go) {

        // Slides this view 650 units left, scaled by the root's x scale, while the binding panel
        // moves in from 650 units right, both over 0.2 seconds.
        AppController.Instance.WaitMoveOutPanel(this.gameObject, Vector3.zero, new Vector3(-650 * this.transform.root.localScale.x, 0, 0), 0.2f);
        AppController.Instance.WaitMoveInPanel(BindPanel.gameObject, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
    }

    void BindThirdParty(GameObject go) {
        // Any sender other than the QQ object is treated as WeChat.
        bool bQQ = go == QQ ? true : false;
        Platform = bQQ ? (int)ThirdParty.QQ : (int)ThirdParty.WeChat;
        string platform = bQQ ? "qq" : "wechat";
        // The native login replies to the object with this name; on platforms other than Android
        // and iPhone no login is started.
        OriginController.Instance.setGameObjectName(this.name);
        if (Application.platform == RuntimePlatform.Android) {
             OriginController.Instance.jo.Call("thirdLogin", platform);
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            callIOS.login(platform);
        }
    }

    /// <summary>
    /// Called from native code with a JSON string. The openId is saved under the key "QQ" or
    /// "WeChat", and the bind request itself carries only the Platform number.
    /// </summary>
    public void thirdloginSuccess(string strData) {
        JSONObject json = JSONObject.Parse(strData);
        string id = json.GetString("openId");
        string platform = Platform == (int)ThirdParty.QQ ? "QQ" : "WeChat";
        PlayerPrefs.SetString(platform, id);
        NetworkManager.Instance.SendBindThirdParty(Platform,BindThirdSucess,errorCallBack);
    }

    public void thirdloginFail() {
        AppController.Instance.ShowTips("申请授权失败");
    }

    private void BindThirdSucess() {
        AppController.Instance.WaitMoveInPanel(BindSucessPanel.gameObject, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
        AppController.Instance.WaitMoveOutPanel(this.gameObject, Vector3.zero, new Vector3(650 * this.transform.root.localScale.x, 0, 0), 0.2f);
        string platform = Platform == (int)ThirdParty.QQ ? "QQ" : "WeChat";
        BindSucessPanel.InfoLabel.text = "您的" + platform + "号";
        // Recording the kind here lets a later SetBtn show it as bound.
        AppController.Instance.Bind.Add(this.Platform);
    }

    private void errorCallBack(short errorcode) {
        AppController.Instance.ShowTips(errorcode.ToString());
    }
}
