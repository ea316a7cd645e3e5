/*
 * Runs the phone-binding form: a number, a verification code and a new password. Requesting a code
 * accepts only numbers that begin with one of a fixed list of three-digit prefixes. It stores the
 * number under "Mobile" and asks the server for a code. When the server replies, RefreshVCode runs
 * a 60-second resend countdown on the button label, and ExpiryCountDown keeps bExpiry true for the
 * number of seconds stored under "Expiry". Next compares the typed code with "VCode", then checks
 * bExpiry and password length before sending the bind request.
 */
using UnityEngine;
using System.Collections;

public class BindingController : MonoBehaviour {

    /// <summary>
    /// True only while ExpiryCountDown runs; before any code is requested it is false, so a
    /// matching code is reported as expired.
    /// </summary>
    bool bExpiry = false;

    public UIInput PhoneNumInput;
    public GameObject GetVCodeBtn;
    public UILabel GetVCodeLabel;

    public UIInput VcodeInput;

    public GameObject NextBtn;

    public UIInput SetPassword;

    public GameObject BackBtn;
    public GameObject AccountView;

    public BindFinish BindSucessPanel;

    void Start () {
        UIEventListener.Get(GetVCodeBtn).onClick = GetVCode;
        UIEventListener.Get(NextBtn).onClick = ClickNextBtn;
        UIEventListener.Get(BackBtn).onClick = ClickBackBtn;
        EventDelegate.Add(PhoneNumInput.onChange, OnInputMobileChange);
    }

    void GetVCode(GameObject go) {
        bool bRight = false;
        // Matched with IndexOf(...) == 0, a plain prefix test; for example "13912345678" passes
        // through 139. Length is enforced only by OnInputMobileChange, which enables the button at
        // exactly 11 characters.
        int[] PhoneCode = new int[] { 133, 153, 180, 181, 189,130, 131, 132, 145, 155, 156, 185, 186,134, 135, 136, 137, 138, 139, 147, 150, 151, 152, 157, 158, 159, 182, 183, 184, 187, 188 };
        foreach (int i in PhoneCode) {
            if (PhoneNumInput.value.IndexOf(i.ToString()) == 0) {
                bRight = true;
                break;
            }
        }
        if (bRight == true) {
            // Stays disabled until the request fails or the 60-second countdown ends, so a second
            // request cannot start meanwhile.
            GetVCodeBtn.GetComponent<UIButton>().isEnabled = false;
            PlayerPrefs.SetString("Mobile", PhoneNumInput.value);
            NetworkManager.Instance.SendBindingGetVCode(VCodeCallBack,VCodeErrorCallBack);
        } else {
            AppController.Instance.ShowTips("请正确填写手机号");
        }
    }

    void ClickNextBtn(GameObject go) {
        // A match is tested before length, so a matching code of any length goes on to the expiry
        // check.
        if (VcodeInput.value == PlayerPrefs.GetString("VCode")) {
            if (!bExpiry) {
                // Ends the resend countdown early and re-enables the button by hand so a new code
                // can be requested at once.
                StopCoroutine("RefreshVCode");
                AppController.Instance.ShowTips("您输入的验证码已过期，请重新获取");
                GetVCodeBtn.GetComponent<UIButton>().isEnabled = true;
            } else if (SetPassword.value.Length < 6) {
                AppController.Instance.ShowTips("密码过短，请输入至少6位的密码");
            }else {
                StopCoroutine("RefreshVCode");
                NetworkManager.Instance.SendBindPhoneRequest(SetPassword.value, BindSucess, BindFail);
            }
        } else if(VcodeInput.value.Length < 4){
            AppController.Instance.ShowTips("请输入正确的验证码");
        } else {
            AppController.Instance.ShowTips("您输入的验证码有误，请重新输入");
        }
    }

    void ClickBackBtn(GameObject go) {
        // Puts the placeholder texts back and empties the inputs so the form starts over when
        // shown again.
        PhoneNumInput.value = "您的手机号码";
        GetVCodeBtn.GetComponent<UIButton>().isEnabled = false;
        GetVCodeLabel.text = "获取验证码";
        VcodeInput.value = string.Empty;
        SetPassword.value = string.Empty;
        SetPassword.GetComponentInChildren<UILabel>().text = "设置一个新密码";
        AppController.Instance.WaitMoveInPanel(AccountView, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
        AppController.Instance.WaitMoveOutPanel(this.gameObject, Vector3.zero, new Vector3(650 * this.transform.root.localScale.x, 0, 0), 0.2f);
    }

    void OnInputMobileChange() {
        GetVCodeBtn.GetComponent<UIButton>().isEnabled = PhoneNumInput.value.Length == 11 ? true : false;
    }

    void VCodeCallBack() {
        StartCoroutine("RefreshVCode");
        // Stopping before starting restarts the expiry window from full for each new code, instead
        // of leaving two countdowns that both write bExpiry.
        StopCoroutine("ExpiryCountDown");
        StartCoroutine("ExpiryCountDown");
    }

    void VCodeErrorCallBack(short errorcode) {
        GetVCodeBtn.GetComponent<UIButton>().isEnabled = true;
        AppController.Instance.ShowTips(errorcode.ToString());
    }


    IEnumerator RefreshVCode() {
        // The label counts 60, 59, … 1 once per second, then returns to its default text and the
        // button is enabled.
        int ResidueTime = 60;
        while (ResidueTime > 0) {
            GetVCodeLabel.text = "重新获取" + ResidueTime.ToString() + "秒";
            yield return new WaitForSeconds(1.0f);
            ResidueTime--;
        }
        GetVCodeLabel.text = "获取验证码";
        GetVCodeBtn.GetComponent<UIButton>().isEnabled = true;
    }

    IEnumerator ExpiryCountDown() {
        bExpiry = true;
        // Counted in whole seconds: with 300 stored, bExpiry stays true for about 300 seconds;
        // with 0 or no key it is cleared at once.
        int Expiry = PlayerPrefs.GetInt("Expiry");
        while (Expiry > 0) {
            yield return new WaitForSeconds(1.0f);
            Expiry--;
        }
        bExpiry = false;
    }

    public void BindSucess() {
        AppController.Instance.WaitMoveInPanel(BindSucessPanel.gameObject, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
        AppController.Instance.WaitMoveOutPanel(this.gameObject, Vector3.zero, new Vector3(650 * this.transform.root.localScale.x, 0, 0), 0.2f);
        // Shows the number saved by GetVCode, not the current input text.
        BindSucessPanel.InfoLabel.text = "您的手机号" + PlayerPrefs.GetString("Mobile");
        AppController.Instance.Bind.Add((int)ThirdParty.Phone);
    }

    public void BindFail(short errorcode) {
        AppController.Instance.ShowTips(errorcode.ToString());
    }
}
