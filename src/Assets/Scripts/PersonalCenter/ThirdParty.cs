//绑定的登录方式（与服务器 Bind、LastLoginWay 数值一致）
public enum ThirdParty
{
    Phone = 0,
    QQ = 1,
    WeChat = 3
}
