/*
 * Opens the ShareSDK share menu for an image on six fixed platforms. Awake must run first: it gets
 * the required ShareSDK component, registers the result handler and fills the platform list that
 * OneKeyShare passes on. Request ids come from a static counter shared by all instances.
 */
using UnityEngine;
using cn.sharesdk.unity3d;
using System.Collections;

[RequireComponent(typeof(ShareSDK))]
public class ShareController : MonoBehaviour
{
    private ShareSDK ssdk;
    private static int reqId = 0;
    private PlatformType[] SharePlatformTypes;

    public void Awake()
    {
        ssdk = this.gameObject.GetComponent<ShareSDK>();
        ssdk.shareHandler = ShareResultHandler;

        SharePlatformTypes = new PlatformType[]{
						PlatformType.SinaWeibo,
                        PlatformType.QQ,
						PlatformType.QZone,
						PlatformType.WeChat,
						PlatformType.WeChatMoments,
						PlatformType.WeChatFavorites,
					};
    }

    public void OneKeyShare(string ImagePath, int Type)
    {
        Hashtable content = new Hashtable();
        content["image"] = ImagePath;
        content["site"] = "TalvoTo";
        content["disableSSOWhenAuthorize"] = true;
        content["shareTheme"] = "classic";
        content["type"] = "1";

        // Type 1 adds text, title and links, type 2 only blanks url, and any other value sends
        // just the base fields.
        switch (Type)
        {
            case 1:
                content["content"] = "TalvoTo 不会装哔\r\n和咸鱼有什么区别\r\n(｡・`ω´･) و✧";
                content["title"] = "TalvoTo";
                content["url"] = "http://social.example/share";
                content["siteUrl"] = "http://social.example";
                content["fromUrl"] = "http://social.example";
                break;
            case 2:
                content["url"] = string.Empty;        // content是分享图片是需要该参数为空。如果需给QQ中添加应用的链接需将链接写在该参数中
                break;
        }

        // Incremented before use, so the first request id is 1.
        reqId++;
        ssdk.ShowShareMenu(reqId, SharePlatformTypes, content, 100, 100);
    }

    public void ShareResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {

    }
}
