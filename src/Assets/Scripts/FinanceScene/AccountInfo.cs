/*
 * Holds inspector-set labels showing an account and its phone, QQ, WeChat and email contact
 * details.
 */
using UnityEngine;

public class AccountInfo : MonoBehaviour {
    public UILabel AccountLabel; // 充值界面中的账户
    public UILabel PhoneLabel;
    public UILabel QQLabel;
    public UILabel WeChatLabel;
    public UILabel EMailLabel;

    GameObject Phone;
    GameObject QQ;
    GameObject WeChat;
    GameObject Email;
}
