// Stand-in for Unity's AndroidJavaObject/AndroidJavaClass and for the phone's activity behind them (sign-in service, photo picker, uploader, recorder) (headless; called members only).
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        static PhoneActivity activity = new PhoneActivity();

        internal static void ResetActivity() { activity = new PhoneActivity(); }

        internal AndroidJavaObject() { }

        /// <summary>
        /// Does nothing here, whereas Unity invokes the named Java method through JNI; only
        /// PhoneActivity overrides it.
        /// </summary>
        public virtual void Call(string methodName, params object[] args) { }

        public T GetStatic<T>(string fieldName)
        {
            // Only currentActivity is answered, and only when T fits a PhoneActivity; Unity reads
            // any static Java field.
            if (fieldName == "currentActivity" && activity is T t) return t;
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        /// <summary>
        /// The class name is ignored, whereas Unity looks up the named Java class and raises an
        /// exception when it is missing.
        /// </summary>
        public AndroidJavaClass(string className) { }
    }

    // com.unity3d.player.UnityPlayer.currentActivity: answers by SendMessage to the registered GameObject on a later frame.
    sealed class PhoneActivity : AndroidJavaObject
    {
        string target = "";
        int voiceCount;

        public override void Call(string methodName, params object[] args)
        {
            string arg = args != null && args.Length > 0 ? args[0]?.ToString() : null;
            string dir = EngineHost.PersistentDataPath;
            switch (methodName)
            {
                case "setAndroidGameObject":
                    target = arg ?? "";
                    break;
                case "thirdLogin":
                    {
                        string platform = arg ?? "qq";
                        string icon = Path.Combine(dir, "thirdparty-" + platform + "-icon.png");
                        Png.WriteBlank(icon, 100, 100);
                        string name = platform == "qq" ? "QQ用户" : "微信用户";
                        Answer("thirdloginSuccess", "{\"openId\":\"" + platform + "-openid-1\",\"name\":\"" + name + "\",\"icon\":\"file://" + icon + "\"}");
                        break;
                    }
                case "callSystemPhoto":
                    {
                        string photo = Path.Combine(dir, "photo-picked.png");
                        Png.WriteBlank(photo, 200, 200);
                        Answer("getPhoto", photo);
                        break;
                    }
                case "uploadIcon":
                    Answer("ossSuccess", Path.GetFileNameWithoutExtension(arg ?? "icon"));
                    break;
                case "saveMyBitmapRound":
                    Answer("getPhoto", arg);
                    break;
                case "transferPicToCamera":
                    Answer("sendpath", arg);
                    break;
                case "startVoice":
                    Debug.Log("phone: recording started");
                    break;
                case "stopVoice":
                    {
                        string voice = Path.Combine(dir, "voice-" + (++voiceCount) + ".amr");
                        File.WriteAllBytes(voice, System.Text.Encoding.ASCII.GetBytes("#!AMR\n"));
                        Answer("voicePath", voice);
                        break;
                    }
                default: // playVoice, initMiStatInterface, MisCountAll, MisCountFault
                    Debug.Log("phone: " + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
                    break;
            }
        }

        void Answer(string method, string value)
        {
            string to = target;
            Engine.Later(() =>
            {
                GameObject go = GameObject.Find(to);
                if (go == null) Debug.LogWarning("phone: GameObject '" + to + "' not found for " + method);
                else go.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
            });
        }
    }
}
