/*
 * Handles one voice message item. Tapping Icon shows Loading, and WaitForDown downloads the audio
 * unless a file named after the URL's last segment already exists in persistentDataPath. It saves
 * the file there and then asks the current Android activity to play the local copy. Url is
 * assigned by StageController.GetVoice.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class TalkInStage : MonoBehaviour {
    public GameObject Camera;
    public UITexture Head;
    public UISprite HeadCircle;
    public UISprite PicBG;
    public GameObject Loading;
    public GameObject Icon;
    public string Url;
    public bool istrue = false;

    AndroidJavaObject jo;

    void Start() {
        UIEventListener.Get(Icon).onClick = PlayVoice;
    }

    void PlayVoice(GameObject go) {

        Loading.SetActive(true);
        StartCoroutine(WaitForDown());
    }

    IEnumerator WaitForDown() {
        int FileNameIndex = Url.LastIndexOf('/');
        string FileSaveName = Url.Substring(FileNameIndex + 1);
        string FileLocalPath = Application.persistentDataPath + "/" + FileSaveName;
        // A cached file skips the download entirely and is played as it is.
        if (!File.Exists(FileLocalPath)) {
            WWW www = new WWW(Url);
            yield return www;
            // On failure Loading is hidden and playback is not attempted.
            if (www.error != null) {
                NGUIDebug.Log("木有down下来 ： " + www.error);
                istrue = false;
                Loading.SetActive(false);
                www.Dispose();
                yield break;
            }
            byte[] bytes = www.bytes;                           // 获取字节流
            File.WriteAllBytes(FileLocalPath, bytes);            // 进行存储
            //释放
            www.Dispose();
        }
        Loading.SetActive(false);
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");//找到类
        jo = jc.GetStatic<AndroidJavaObject>("currentActivity");//获取当前Activity
        jo.Call("setAndroidGameObject", name);//传值
        jo.Call("playVoice", FileLocalPath); //播放下载下来的语音

    }
}
