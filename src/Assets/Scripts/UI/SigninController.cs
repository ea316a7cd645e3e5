/*
 * Drives the sign-in scene: automatic login from saved preferences, manual phone login, phone
 * registration, password reset and QQ/WeChat login, with panels sliding in and out through
 * AppController. Start wires every button and input, starts a background auto-login, and shortly
 * after hides every panel except the login panel. Registration runs Register (phone, verification
 * code, password), then Sex, then Data (nickname, birthday, photo), and finishes with a register
 * request whose success loads MainScene like a normal login. Third-party login calls native code,
 * receives its result through the public thirdlogin methods, and then either logs in or joins the
 * same Sex and Data steps. Login data such as the mobile number, password, open IDs and last login
 * way persist in PlayerPrefs and are read back by the auto-login.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Boomlagoon.JSON;
public class SigninController : MonoBehaviour
{

    public GameObject LoginPanel;
    public GameObject SigninButton;
    /// <summary>
    /// Cached in Init so the login request can disable the button and change its label, and
    /// ErrorCallBack can restore them.
    /// </summary>
    UIButton SigninUIButton;
    UILabel SigninButtonLabel;
    public UIInput UsernameInput;
    public UIInput PasswordInput;
    public GameObject RegisterBtn;
    public GameObject ForgotBtn;
    public GameObject QQBtn;
    public GameObject WechatBtn;
    public GameObject RegisterPanel;
    public GameObject RegisterBackBtn;
    public UIInput MobileInput;
    public UIInput VCodeInput;
    public GameObject GetVCodeBtn;
    public UIInput RegPwdInput;
    public GameObject HasAccountBtn;
    public GameObject RegisterNextBtn;
    public UIToggle ReadToggle;
	public GameObject ReadAgreementBtn;
    public GameObject AgreementPanel;
	public GameObject AgreeementBackBtn;
	
	public GameObject ForgotPanel;
	public UIInput ForgotMobileInput;
    public UIInput ForgotVCodeInput;
    public UIInput ForgotPwdInput;
    public GameObject ForgotGetVCodeBtn;
	public GameObject ForgotNextBtn;
	public GameObject ForgotBackBtn;

    public GameObject SexPanel;
    public GameObject SexNextBtn;
    public GameObject MaleBtn;
    public GameObject FemaleBtn;
    public GameObject MaleSetObject;
    public GameObject MaleUnsetObject;
    public GameObject FemaleSetObject;
    public GameObject FemaleUnsetObject;
    public Animator StartMaleCtrl;
    public Animator StartFemaleCtrl;
    /// <summary>
    /// True for 3.5 seconds after a gender click starts the model animations; while it is set,
    /// further clicks change the selection but fire no new triggers.
    /// </summary>
    bool isAnimating;
    /// <summary>
    /// Set when a QQ/WeChat login starts and cleared when phone registration opens; chooses the
    /// head image handling in ClickTipsEnterBtn and the register request in ClickFinishRegBtn.
    /// </summary>
    bool b3rdPartyLogin;
    
    public GameObject DataPanel;
    public UITexture HeadTex;
    public GameObject GetPhotoBtn;
    public UIInput NickNameInput;
	public GameObject SetAgeButton;
	public ChooseBirthday SetAgePanel;
	
	public GameObject DataBackBtn;
	public GameObject FinishBtn;
	
	public GameObject LoadingPanel;
    public GameObject NewVersionTip;

    //自动登录
    bool AutoLogin;
    /// <summary>
    /// Counts automatic retries; ErrorCallBack gives up once it reaches 4, after the first attempt
    /// plus four retries.
    /// </summary>
    int AutoLoginTimes = 0;
    int LastLoginWay; //增加anysdk登陆相关，0=手机号登陆，1=QQ登陆，3=微信登陆

	public UIPanel RegisterUIPanel;
    public UIPanel ForgotUIPanel;
    public UIPanel SexUIPanel;
    public UIPanel DataUIPanel;
    public UIPanel SetAgeUIPanel;
    public UIPanel AgreementUIPanel;

    public Transform MaleModel;
    public Transform FemaleModel;

    bool isReg;

    /// <summary>
    /// Static, so the head URL, nickname and platform kept from the last third-party callback stay
    /// available to the later registration steps.
    /// </summary>
    static string _3rdHeadUrl;
    static string _3rdNickName;
    static int Platform = 0;

    /// <summary>
    /// True while the phone registration code is still valid, that is, while ExpiryCountDown is
    /// running; bForgotExpiry does the same for the reset flow.
    /// </summary>
    bool bExpiry = false;
    bool bForgotExpiry = false;

    void Start()
    {
        Init();
        AddEvents();
        // Delayed by 0.1 s so the panels can run their own startup before Close hides them.
        Invoke("Close", 0.1f);
    }

    /// <summary>
    /// Resets the scene to the login view: the other panels are hidden, the gender models return to
    /// the origin, and the Data panel is moved off screen to x = 1000 rather than deactivated.
    /// </summary>
    void Close()
    {
        RegisterPanel.SetActive(false);
        ForgotPanel.SetActive(false);
        SexPanel.SetActive(false);
        MaleModel.localPosition = Vector3.zero;
        FemaleModel.localPosition = Vector3.zero;
        DataPanel.transform.localPosition = new Vector3(1000, 0, 0);
        SetAgePanel.gameObject.SetActive(false);
        AgreementPanel.SetActive(false);

        // The sliding panels share depth 3; the birthday picker gets 4 so it draws above the Data
        // panel it opens over.
        RegisterUIPanel.depth = 3;
        ForgotUIPanel.depth = 3;
        SexUIPanel.depth = 3;
        DataUIPanel.depth = 3;
        SetAgeUIPanel.depth = 4;
        AgreementUIPanel.depth = 3;

        // The new-version tip shows only when no PlayerPrefs entry exists under the key "1".
        NewVersionTip.SetActive(!PlayerPrefs.HasKey("1"));
    }

    void Init()
    {
        SigninUIButton = SigninButton.GetComponent<UIButton>();
        SigninButtonLabel = SigninButton.GetComponentInChildren<UILabel>();

        // Both coroutines run at the same time; TryLogin polls AppController.NetworkReady, so it
        // does not depend on GetUrl finishing first.
        StartCoroutine(AppController.Instance.GetUrl());
        StartCoroutine(TryLogin());
    }

    void AddEvents()
    {
        // The back button on the Register panel and the "has account" button share one handler, so
        // both return to the login panel.
        UIEventListener.Get(SigninButton).onClick = CheckSignin;

        UIEventListener.Get(RegisterBtn).onClick = ClickRegisterBtn;
        UIEventListener.Get(ForgotBtn).onClick = ClickForgotBtn;
        UIEventListener.Get(QQBtn).onClick = Click3rdLoginBtn;
        UIEventListener.Get(WechatBtn).onClick = Click3rdLoginBtn;

        EventDelegate.Add(MobileInput.onChange, OnInputMobileChange);
        EventDelegate.Add(ReadToggle.onChange, OnReadToggleChange);

        UIEventListener.Get(RegisterBackBtn).onClick = ClickHasAccountBtn;
        UIEventListener.Get(GetVCodeBtn).onClick = ClickGetVCodeBtn;

        UIEventListener.Get(RegisterNextBtn).onClick = ClickRegisterNextBtn;
        UIEventListener.Get(HasAccountBtn).onClick = ClickHasAccountBtn;

        UIEventListener.Get(ReadAgreementBtn).onClick = ReadAgreement;
        UIEventListener.Get(AgreeementBackBtn).onClick = BackRegister;

        UIEventListener.Get(MaleBtn).onClick = ClickChooseSexBtn;
        UIEventListener.Get(FemaleBtn).onClick = ClickChooseSexBtn;
        UIEventListener.Get(SexNextBtn).onClick = ClickSexNextBtn;

        UIEventListener.Get(SetAgeButton).onClick = ClickSetAge;
        UIEventListener.Get(GetPhotoBtn).onClick = ClickGetPhotoBtn;

        UIEventListener.Get(DataBackBtn).onClick = ClickDataBackBtn;
        UIEventListener.Get(FinishBtn).onClick = ClickFinishRegBtn;

        EventDelegate.Add(ForgotMobileInput.onChange, OnInputForgotMobileChange);
        UIEventListener.Get(ForgotGetVCodeBtn).onClick = ClickForgotGetVCodeBtn;
        UIEventListener.Get(ForgotNextBtn).onClick = ClickForgotNextBtn;
        UIEventListener.Get(ForgotBackBtn).onClick = ClickForgotBackBtn;
    }

    /// <summary>
    /// Waits until the network is ready plus one more second, then replays the saved login way;
    /// when nothing usable is saved the loading panel is hidden so the login form shows.
    /// </summary>
    IEnumerator TryLogin()
    {
        while (!AppController.NetworkReady)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(1f);

        // Set before any request goes out, so a failure from this path is routed into
        // ErrorCallBack's retry branch.
        AutoLogin = true;

        // When AppController.Instance.bSame is true no login is attempted and, in the else branch,
        // the loading panel is left as it is.
        if (PlayerPrefs.HasKey("LastLoginWay")&& !AppController.Instance.bSame)
        {
            switch (PlayerPrefs.GetInt("LastLoginWay"))
            {
                case (int)ThirdParty.Phone://手机号登陆
                    // A phone login needs both the mobile number and the password saved by an
                    // earlier CheckSignin.
                    if (PlayerPrefs.HasKey("Mobile") && PlayerPrefs.HasKey("Password"))
                    {

                        NetworkManager.Instance.SendSignin(PlayerPrefs.GetString("Mobile"), PlayerPrefs.GetString("Password"), SigninCallBack, ErrorCallBack);
                    }
                    else
                    {
                        LoadingPanel.SetActive(false);
                    }
                    break;
                case (int)ThirdParty.QQ://QQ登陆
                    if (PlayerPrefs.HasKey("QQ"))
                    {
                        // The third-party login is sent only if an open ID was saved under the
                        // matching key by thirdloginSuccess.
                        NetworkManager.Instance.SendLoginThirdLogin(SigninCallBack, ErrorCallBack, (int)ThirdParty.QQ);
                    }
                    else
                    {
                        LoadingPanel.SetActive(false);
                    }
                    break;
                case (int)ThirdParty.WeChat://微信登陆
                    if (PlayerPrefs.HasKey("WeChat"))
                    {
                        NetworkManager.Instance.SendLoginThirdLogin(SigninCallBack, ErrorCallBack, (int)ThirdParty.WeChat);
                    }
                    else
                    {
                        LoadingPanel.SetActive(false);
                    }
                    break;
                default:
                    LoadingPanel.SetActive(false);
                    break;
            }

        }
        else
        {
            if (!AppController.Instance.bSame)
            {
                LoadingPanel.SetActive(false);
            }
              
        }
    }

    /// <summary>
    /// Validates the form, saves the credentials for later auto-login, locks the button and sends
    /// the login; the button is unlocked again only by ErrorCallBack, since success leaves the
    /// scene.
    /// </summary>
    void CheckSignin(GameObject go)
    {
        if (UsernameInput.value == string.Empty)
        {
            AppController.Instance.ShowTips("请正确填写手机号");
            return;
        }
        else if (PasswordInput.value == string.Empty)
        {
            AppController.Instance.ShowTips("*Empty password.");
            return;
        }

        // Only the length is checked here, so any input of 11 or more characters passes; the
        // prefix check is used only when requesting a code.
        if (UsernameInput.value.Length < 11)
        {
            AppController.Instance.ShowTips("请正确填写手机号");
            return;
        }

        PlayerPrefs.SetString("Mobile", UsernameInput.value);
        PlayerPrefs.SetString("Password", PasswordInput.value);

        SigninUIButton.isEnabled = false;
        SigninButtonLabel.text = "登录中...";
        // Clearing AutoLogin makes a failure of this manual request show its error at once instead
        // of retrying.
        AutoLogin = false;

        LastLoginWay = (int)ThirdParty.Phone;
        PlayerPrefs.SetInt("LastLoginWay", LastLoginWay);

        NetworkManager.Instance.SendSignin(UsernameInput.value, PasswordInput.value, SigninCallBack, ErrorCallBack);
    }

    void ClickChooseSexBtn(GameObject go)
    {
        // Gender 1 is male and 2 is female; the Set and Unset objects are toggled in opposite
        // pairs so exactly one side appears selected.
        bool isMale = (go == MaleBtn) ? true : false;

        MaleSetObject.SetActive(isMale);
        MaleUnsetObject.SetActive(!isMale);
        FemaleSetObject.SetActive(!isMale);
        FemaleUnsetObject.SetActive(isMale);

        DataManager.player.SetGender(isMale ? 1 : 2);

        // Sex Next stays disabled after entering the Sex panel until a gender has been picked.
        SexNextBtn.GetComponent<UIButton>().isEnabled = true;

        if (!isAnimating)
        {
            StartMaleCtrl.SetTrigger(isMale ? "On" : "Off");
            StartFemaleCtrl.SetTrigger(isMale ? "Off" : "On");

            isAnimating = true;

            // Only the triggers are rate-limited; the highlight and stored gender follow every
            // click even during the 3.5 s lockout.
            Invoke("SetAnim", 3.5f);
        }
    }

    void SetAnim()
    {
        isAnimating = false;
    }

    /// <summary>
    /// Shared success path for phone, third-party and register requests; on Android the login is
    /// reported to native code and TalkingData first.
    /// </summary>
    void SigninCallBack()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                //Save call back name
                OriginController.Instance.setGameObjectName(name, false);
                //MIS CALL
                OriginController.Instance.jo.Call("MisCountAll", AppController.CurrentChannel.ToString(), "Login");
                TalkingDataPlugin.TrackEventWithLabel("Login", AppController.CurrentChannel.ToString());
            }
            catch (System.Exception)
            {

                
            }
           
        }
        AppController.LoadLevel("MainScene");
    }

    /// <summary>
    /// Shared failure handler for login requests; during auto-login it retries by restarting
    /// TryLogin until AutoLoginTimes reaches 4, then clears every saved login key.
    /// </summary>
    void ErrorCallBack(short errorcode)
    {
        // Trace: failures one to four raise AutoLoginTimes from 0 to 4 and retry; the fifth
        // failure finds 4, matches the second branch and stops.
        if (AutoLoginTimes < 4 && AutoLogin)
        {
            AutoLoginTimes++;
            StartCoroutine(TryLogin());
        }
        else if (AutoLoginTimes > 3 && AutoLogin)
        {
            AutoLogin = false;
            LoadingPanel.SetActive(false);
            AppController.Instance.ShowTips(errorcode.ToString());
            PlayerPrefs.DeleteKey("LastLoginWay");
            PlayerPrefs.DeleteKey("Mobile");
            PlayerPrefs.DeleteKey("Password");
            PlayerPrefs.DeleteKey("QQ");
            PlayerPrefs.DeleteKey("WeChat");
        }
        else
        {
            LoadingPanel.SetActive(false);
            AppController.Instance.ShowTips(errorcode.ToString());
        }


        // Runs on every branch so a failed manual login can be submitted again.
        SigninUIButton.isEnabled = true;
        SigninButtonLabel.text = "登    录";

       
    }

    void ReadAgreement(GameObject go)
    {
        // Forward navigation slides the current panel out to the left and brings the next one in
        // from +650; back navigation mirrors this, and the exit offset is scaled by the root's x
        // scale.
        AppController.Instance.WaitMoveOutPanel(RegisterPanel, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(AgreementPanel, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
    }

	void BackRegister(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(AgreementPanel, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(RegisterPanel, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
    }

    void ClickHasAccountBtn(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(RegisterPanel, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(LoginPanel, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
    }

    void ClickRegisterBtn(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(LoginPanel, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(RegisterPanel, new Vector3(650, 0, 0), Vector3.zero, 0.2f);

        // Getting a code stays disabled until OnInputMobileChange sees exactly 11 characters.
        GetVCodeBtn.GetComponent<UIButton>().isEnabled = false;
        b3rdPartyLogin = false;
    }

    void OnReadToggleChange()
    {
        // Registration cannot continue unless the agreement toggle is ticked.
        RegisterNextBtn.GetComponent<UIButton>().isEnabled = ReadToggle.value;
    }

    void OnInputMobileChange()
    {
        GetVCodeBtn.GetComponent<UIButton>().isEnabled = (MobileInput.value.Length == 11) ? true : false;
    }

    /// <summary>
    /// Accepts the number only if it starts with one of the listed three-digit prefixes; for
    /// example "13812345678" starts with "138" and passes, while "12012345678" matches none and
    /// shows a tip.
    /// </summary>
    void ClickGetVCodeBtn(GameObject go)
    {
        bool CheckMobile = false;
        int[] MobilePrefixes = new int[] { 133,153,180,181,189,130,131,132,145,155,156,185,186,134,135,136,137,138,139,147,150,151,152,157,158,159,182,183,184,187,188 };
        foreach (var item in MobilePrefixes)
        {
            if (MobileInput.value.IndexOf(item.ToString())==0)
            {
                CheckMobile = true;
                break;
            }
        }
        if (CheckMobile)
        {
            GetVCodeBtn.GetComponent<UIButton>().isEnabled = false;
            // The number is saved under Mobile before SendGetVCode, which takes no number
            // argument.
            PlayerPrefs.SetString("Mobile", MobileInput.value);

            NetworkManager.Instance.SendGetVCode(VCodeCallBack, VCodeErrorCallBack);

        }
        else
        {
            AppController.Instance.ShowTips("请正确填写手机号");
        }
        
        
    }

    /// <summary>
    /// The coroutines are started by name so they can be stopped by name; restarting
    /// ExpiryCountDown makes a new code get a full validity window.
    /// </summary>
    void VCodeCallBack()
    {
        StartCoroutine("RefreshVCode");
        StopCoroutine("ExpiryCountDown");
        StartCoroutine("ExpiryCountDown");
    }

    /// <summary>
    /// Re-enables the button so the user can ask again after a failed request.
    /// </summary>
    void VCodeErrorCallBack(short errorcode)
    {
        GetVCodeBtn.GetComponent<UIButton>().isEnabled = true;
        AppController.Instance.ShowTips(errorcode.ToString());
    }

    /// <summary>
    /// Shows a 60-second resend countdown on the button label, from 60 down to 1, then restores the
    /// label and re-enables the button.
    /// </summary>
    IEnumerator RefreshVCode()
    {
        int ResidueTime = 60; //剩余时间

        UILabel GetVCodeLabel = GetVCodeBtn.GetComponentInChildren<UILabel>();

        while (ResidueTime > 0)
        {
            GetVCodeLabel.text = "重新获取" + ResidueTime.ToString() + "秒";

            yield return new WaitForSeconds(1);
            ResidueTime--;
        }

        GetVCodeLabel.text = "获取验证码";
        GetVCodeBtn.GetComponent<UIButton>().isEnabled = true;
    }

    /// <summary>
    /// Keeps bExpiry true for the number of seconds saved under Expiry; if that key is missing
    /// GetInt returns 0, so the flag goes false again at once and any code counts as expired.
    /// </summary>
    IEnumerator ExpiryCountDown()
    {
        bExpiry = true;
        int Expiry = PlayerPrefs.GetInt("Expiry");
        while (Expiry > 0)
        {
            yield return new WaitForSeconds(1);
            Expiry--;
        }
        bExpiry = false;
    }

    /// <summary>
    /// Checks run in order: the code must equal the one stored under VCode, it must still be within
    /// its validity window, and the password must have at least 6 characters before the Sex panel
    /// opens.
    /// </summary>
    public void ClickRegisterNextBtn(GameObject go)
    {
        UILabel GetVCodeLabel = GetVCodeBtn.transform.GetChild(0).GetComponent<UILabel>();

        if (VCodeInput.value == PlayerPrefs.GetString("VCode"))
        {
            if (!bExpiry)
            {
                // Stopping the countdown leaves the label at its last number, while the button is
                // re-enabled so a new code can be requested.
                StopCoroutine("RefreshVCode");
                AppController.Instance.ShowTips("您输入的验证码已过期，请重新获取");
                GetVCodeBtn.GetComponent<UIButton>().isEnabled = true;
            }
            else if (RegPwdInput.value.Length < 6)
            {
                AppController.Instance.ShowTips("密码过短，请输入至少6位的密码");
            }
            else
            {
                StopCoroutine("RefreshVCode");
                // The password is only saved here; it is not sent until the register request in
                // ClickFinishRegBtn.
                PlayerPrefs.SetString("Password", RegPwdInput.value);
                AppController.Instance.WaitMoveOutPanel(RegisterPanel, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.3f);
                AppController.Instance.WaitMoveInPanel(SexPanel, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
                
                SexNextBtn.GetComponent<UIButton>().isEnabled = false;
            }
        }
        else if (VCodeInput.value.Length < 4)
        {
            AppController.Instance.ShowTips("请输入正确的验证码");
        }
        else
        {
            AppController.Instance.ShowTips("您输入的验证码有误，请重新输入");
        }
    }

    /// <summary>
    /// Asks for confirmation of the chosen gender; only the confirm button continues, through
    /// ClickTipsEnterBtn.
    /// </summary>
    void ClickSexNextBtn(GameObject go)
    {
        string SexStr = DataManager.player.IsMale() ? "男" : "女";
        AppController.Instance.ShowConfirmTips("确定选择" + SexStr + "性角色吗？", ClickTipsEnterBtn, "确定", "取消");
    }

    void ClickTipsEnterBtn(GameObject go)
    {
        AppController.Instance.CloseConfirmTips(go);

        AppController.Instance.WaitMoveOutPanel(SexPanel, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(DataPanel, new Vector3(650, 0, 0), Vector3.zero, 0.2f);

        // Third-party users keep the nickname set in thirdloginReg, and their head ID is cleared;
        // phone users get the default head image for their gender from Resources.
        if (b3rdPartyLogin)
        {
            DataManager.player.SetHeadID(string.Empty);
            NickNameInput.value = DataManager.player.GetNickname();
        }
        else
        {
            string HeadUrl = (DataManager.player.IsMale()) ? "UIPublic_Default_Male" : "UIPublic_Default_Female";

            Texture2D DefaultHeadTex = (Texture2D)Resources.Load(HeadUrl);
            HeadTex.mainTexture = DefaultHeadTex;
        }
        
    }

    /// <summary>
    /// A nickname of at least 2 characters is required; the request then goes to the third-party or
    /// phone register endpoint, the former using the static Platform value.
    /// </summary>
    void ClickFinishRegBtn(GameObject go)
    {
        if (NickNameInput.value.Length < 2)
        {
            AppController.Instance.ShowTips("昵称过短");
            return;
        }
        DataManager.player.SetNickname(NickNameInput.value);

        if (b3rdPartyLogin)
        {
            NetworkManager.Instance.SendThirdLoginReg(RegCallBack, RegErrorCallBack,Platform);
        }
        else
        {
            NetworkManager.Instance.SendRegisterRequest(RegCallBack, RegErrorCallBack);
        }

        
    }

    /// <summary>
    /// Reports the registration on Android, swallowing native errors, then reuses SigninCallBack to
    /// enter MainScene.
    /// </summary>
    void RegCallBack()
    {
        //MIS 埋点统计
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                //Save call back name
                OriginController.Instance.setGameObjectName(name, false);
                //MIS CALL
                OriginController.Instance.jo.Call("MisCountAll", AppController.CurrentChannel.ToString(), "Register");
                TalkingDataPlugin.TrackEventWithLabel("Register", AppController.CurrentChannel.ToString());
            }
            catch (System.Exception)
            {
            }
            

            
        }
        isReg = true;
        SigninCallBack();

        Debug.Log("注册成功");
    }

    void RegErrorCallBack(short errorcode)
    {
        AppController.Instance.ShowTips(errorcode.ToString());
    }

    /// <summary>
    /// Registers SetAge as the picker's result callback before sliding the picker in.
    /// </summary>
    void ClickSetAge(GameObject go)
    {
        SetAgePanel.ReturnVoid(SetAge);
        AppController.Instance.WaitMoveInPanel(SetAgePanel.gameObject, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
    }

    /// <summary>
    /// Stores the chosen date on the player, then shows the age the player computes from it on the
    /// button label.
    /// </summary>
    void SetAge(int _setyear, int _setmonth, int _setday)
    {
        DataManager.player.SetBirthday(_setyear, _setmonth, _setday);

        SetAgeButton.GetComponent<UILabel>().text = DataManager.player.GetAge().ToString() + "  岁";
    }

    /// <summary>
    /// Hands the head texture to OriginController and opens the native photo picker; on platforms
    /// other than Android and iOS nothing is opened.
    /// </summary>
    void ClickGetPhotoBtn(GameObject go)
    {
        OriginController.Instance.CustomHeadTex = HeadTex;
        OriginController.Instance.setGameObjectName(name, true);

        if (Application.platform == RuntimePlatform.Android)
        {
            OriginController.Instance.jo.Call("callSystemPhoto", true);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            callIOS.callSystemPhoto();
        }
    }

    void ClickDataBackBtn(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(DataPanel, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(SexPanel, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
    }

    //忘记密码

    void ClickForgotBtn(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(LoginPanel, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(ForgotPanel, new Vector3(650, 0, 0), Vector3.zero, 0.2f);

        ForgotGetVCodeBtn.GetComponent<UIButton>().isEnabled = false;
    }

    void OnInputForgotMobileChange()
    {
        ForgotGetVCodeBtn.GetComponent<UIButton>().isEnabled = (ForgotMobileInput.value.Length == 11) ? true : false;
    }

    /// <summary>
    /// Uses the same prefix check as registration, but saves the number under ForgotMobile and
    /// passes it to the request directly.
    /// </summary>
    void ClickForgotGetVCodeBtn(GameObject go)
    {
        bool CheckMobile = false;
        int[] MobilePrefixes = new int[] { 133, 153, 180, 181, 189, 130, 131, 132, 145, 155, 156, 185, 186, 134, 135, 136, 137, 138, 139, 147, 150, 151, 152, 157, 158, 159, 182, 183, 184, 187, 188 };
        foreach (var item in MobilePrefixes)
        {
            if (ForgotMobileInput.value.IndexOf(item.ToString()) == 0)
            {
                CheckMobile = true;
                break;
            }
        }
        if (CheckMobile)
        {
            ForgotGetVCodeBtn.GetComponent<UIButton>().isEnabled = false;
            PlayerPrefs.SetString("ForgotMobile", ForgotMobileInput.value);

            NetworkManager.Instance.SendGetForgotPwdVCode(ForgotMobileInput.value, ForgotVCodeCallBack, ForgotVCodeErrorCallBack);

        }
        else
        {
            AppController.Instance.ShowTips("请正确填写手机号");
        }


    }

    /// <summary>
    /// Mirrors VCodeCallBack with the reset flow's countdown and expiry coroutines.
    /// </summary>
    void ForgotVCodeCallBack()
    {
        StartCoroutine("RefreshForgotVCode");
        StopCoroutine("ForgotExpiryCountDown");
        StartCoroutine("ForgotExpiryCountDown");
    }

    void ForgotVCodeErrorCallBack(short errorcode)
    {
        ForgotGetVCodeBtn.GetComponent<UIButton>().isEnabled = true;
        AppController.Instance.ShowTips(errorcode.ToString());
    }

    IEnumerator RefreshForgotVCode()
    {
        int ResidueTime = 60; //剩余时间

        UILabel GetVCodeLabel = ForgotGetVCodeBtn.GetComponentInChildren<UILabel>();

        while (ResidueTime > 0)
        {
            GetVCodeLabel.text = "重新获取" + ResidueTime.ToString() + "秒";

            yield return new WaitForSeconds(1);
            ResidueTime--;
        }

        GetVCodeLabel.text = "获取验证码";
        ForgotGetVCodeBtn.GetComponent<UIButton>().isEnabled = true;
    }

    /// <summary>
    /// Same timing rule as ExpiryCountDown, including the immediate expiry when Expiry is missing,
    /// but sets bForgotExpiry.
    /// </summary>
    IEnumerator ForgotExpiryCountDown()
    {
        bForgotExpiry = true;
        int Expiry = PlayerPrefs.GetInt("Expiry");
        while (Expiry > 0)
        {
            yield return new WaitForSeconds(1);
            Expiry--;
        }
        bForgotExpiry = false;
    }

    /// <summary>
    /// Follows the same check order as ClickRegisterNextBtn against the same VCode key, but sends
    /// the new password for the saved ForgotMobile number right away.
    /// </summary>
    public void ClickForgotNextBtn(GameObject go)
    {       
        UILabel GetVCodeLabel = ForgotGetVCodeBtn.transform.GetChild(0).GetComponent<UILabel>();
        if (ForgotVCodeInput.value == PlayerPrefs.GetString("VCode"))
        {
            if (!bForgotExpiry)
            {
                StopCoroutine("RefreshForgotVCode");
                AppController.Instance.ShowTips("您输入的验证码已过期，请重新获取");
                ForgotGetVCodeBtn.GetComponent<UIButton>().isEnabled = true;
            }
            else if (ForgotPwdInput.value.Length < 6)
            {
                AppController.Instance.ShowTips("密码过短，请输入至少6位的密码");
            }
            else
            {               
                StopCoroutine("RefreshForgotVCode");
                NetworkManager.Instance.SendSetNewPwd(PlayerPrefs.GetString("ForgotMobile"), ForgotPwdInput.value, SetNewPwdSuccess, SetNewPwdFail);

              
            }
        }
        else if (ForgotVCodeInput.value.Length < 4)
        {
            AppController.Instance.ShowTips("请输入正确的验证码");
        }
        else
        {
            AppController.Instance.ShowTips("您输入的验证码有误，请重新输入");
        }
    }

    /// <summary>
    /// After a successful reset the user returns to the login panel to sign in with the new
    /// password.
    /// </summary>
    void SetNewPwdSuccess()
    {
        AppController.Instance.WaitMoveOutPanel(ForgotPanel, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(LoginPanel, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);

        AppController.Instance.ShowTips("密码已修改成功，请重新登陆");
    }

    void SetNewPwdFail(short errorcode)
    {
        AppController.Instance.ShowTips(errorcode.ToString());
    }

    void ClickForgotBackBtn(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(ForgotPanel, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(LoginPanel, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
    }

    //第三方登录

   void Click3rdLoginBtn(GameObject go)
    {
        Platform = (go == QQBtn) ? (int)ThirdParty.QQ : (int)ThirdParty.WeChat;//平台，1=qq，3=微信
        string PlatformStr = (go == QQBtn) ? "qq" : "wechat";
        b3rdPartyLogin = true;

        // Passes this GameObject's name to OriginController before the native call.
        OriginController.Instance.setGameObjectName(name, false);

        if (Application.platform == RuntimePlatform.Android)
        {
            OriginController.Instance.jo.Call("thirdLogin", PlatformStr);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            callIOS.login(PlatformStr);
        }
        
    }

    /// <summary>
    /// 第三方登录成功
    /// </summary>
    /// <param name="strData">json格式：{openId:xxx,name:xxx,icon:xx}（openId:openid，name:昵称，icon：头像地址）</param>
    public void thirdloginSuccess(string strData)
    {
      
        var data = JSONObject.Parse(strData);

        // The player object is created here if missing, since the registration steps write to it.
        if (DataManager.player == null)
        {
            DataManager.player = new Player();
        }

        string openId = data.GetString("openId");
        string key = (Platform == (int)ThirdParty.QQ) ? "QQ" : "WeChat";

        PlayerPrefs.SetString(key, openId);

        _3rdHeadUrl = data.GetString("icon");

        _3rdHeadUrl = _3rdHeadUrl.Replace("\\", string.Empty);

        _3rdNickName = data.GetString("name");

        NetworkManager.Instance.SendCheckThirdLogin(thirdloginReg, thirdloginLogin, Platform);

    }

    /// <summary>
    /// Starts registration for a new third-party account: gender defaults to male, the nickname is
    /// preset, and the flow jumps from the login panel straight to the Sex panel while the avatar
    /// downloads.
    /// </summary>
    public void thirdloginReg()
    {
        DataManager.player.SetGender(1);
        DataManager.player.SetNickname(_3rdNickName);

        OriginController.Instance.CustomHeadTex = HeadTex;

        AppController.Instance.WaitMoveOutPanel(LoginPanel, Vector3.zero, new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.3f);
        AppController.Instance.WaitMoveInPanel(SexPanel, new Vector3(650, 0, 0), Vector3.zero, 0.2f);

        StartCoroutine(LoadHeadTexture(_3rdHeadUrl));
    }

    /// <summary>
    /// Downloads the avatar to a file under persistentDataPath and asks native code to make a round
    /// version of it; a download error only shows a tip.
    /// </summary>
    IEnumerator LoadHeadTexture(string url)
    {
        WWW _www = new WWW(url);
        yield return _www;
        if (_www.error != null)
        {
            AppController.Instance.ShowTips("头像下载失败.");
        }
        else
        {
            // The name joins the date and time fields without padding, then a 4-digit random
            // number, e.g. seconds 5 and random 42 end in "50042.png".
            string Name = "/TalvoTo3rdHead"
                    + System.DateTime.Now.Year
                    + System.DateTime.Now.Month
                    + System.DateTime.Now.Day
                    + System.DateTime.Now.Hour
                    + System.DateTime.Now.Minute
                    + System.DateTime.Now.Second
                    + UnityEngine.Random.Range(0, 9999).ToString().PadLeft(4, '0') + ".png";

            byte[] bytes = _www.bytes;
            string DestFilePath = Application.persistentDataPath + Name;
            File.WriteAllBytes(DestFilePath, bytes);

            OriginController.Instance.setGameObjectName(name, true);

            if (Application.platform == RuntimePlatform.Android)
            {
                OriginController.Instance.jo.Call("saveMyBitmapRound", DestFilePath);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                callIOS.getCircleImage(DestFilePath);
            }
        }
        // Disposed after both the error and the success branch.
        _www.Dispose();
    }

    /// <summary>
    /// Handles the error code from the account check: 11032 is treated as an existing account and
    /// logged in directly, remembering the platform as LastLoginWay for auto-login.
    /// </summary>
    public void thirdloginLogin(short errorcode)
    {
        switch (errorcode)
        {
            case 1://未知错误
                AppController.Instance.ShowTips("申请授权失败");
                break;
            case 11032://此账号已经注册，直接登录
                // Clearing AutoLogin makes ErrorCallBack show a failure of this login instead of
                // retrying.
                AutoLogin = false;

                LastLoginWay = Platform;
                PlayerPrefs.SetInt("LastLoginWay", LastLoginWay);

                NetworkManager.Instance.SendLoginThirdLogin(SigninCallBack, ErrorCallBack, Platform);
                break;
            default:
                AppController.Instance.ShowTips(errorcode.ToString());
                break;
        }
       
    }

    /// <summary>
    /// Shows the same authorization-failed tip as error code 1 in thirdloginLogin.
    /// </summary>
    public void thirdloginFail()
    {
        AppController.Instance.ShowTips("申请授权失败");
    }
}
