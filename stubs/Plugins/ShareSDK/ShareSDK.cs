// Stand-in for the ShareSDK Unity plug-in (cn.sharesdk.unity3d; called members only): "shares" by logging and reports success a frame later.
using System.Collections;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType { SinaWeibo, QZone, WeChat, WeChatMoments, WeChatFavorites, QQ }

    public enum ResponseState { Begin, Success, Fail, Cancel }

    public class ShareSDK : MonoBehaviour
    {
        public delegate void ShareResultEvent(int reqID, ResponseState state, PlatformType type, Hashtable result);

        public ShareResultEvent shareHandler;

        public void ShowShareMenu(int reqID, PlatformType[] platforms, Hashtable content, int x, int y)
        {
            PlatformType type = platforms != null && platforms.Length > 0 ? platforms[0] : PlatformType.WeChat;
            Debug.Log("ShareSDK: share #" + reqID + " to " + type + ": " + (content != null ? content["title"] ?? content["image"] : null));
            StartCoroutine(Answer(reqID, type));
        }

        IEnumerator Answer(int reqID, PlatformType type)
        {
            yield return null;
            // Always reports Success with an empty result one frame later, where the real plug-in
            // reports the user's actual outcome.
            if (shareHandler != null) shareHandler(reqID, ResponseState.Success, type, new Hashtable());
        }
    }
}
