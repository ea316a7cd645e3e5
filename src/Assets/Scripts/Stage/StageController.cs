/*
 * Drives the chat stage of a room. Start checks the static CurrentRoom and wires the buttons, then
 * shortly afterwards hides the side panels and sets their UIPanel depths. Picture and voice
 * messages are added under ChatParent at a shared PosY that drops 170 units per item. Pictures
 * load through WaitPicture, which caches each file in persistentDataPath under the last segment of
 * its URL. Tapping a loaded picture enlarges it, and tapping one that failed downloads it again.
 * Holding TalkButton starts Android voice recording and releasing it stops it; the recording comes
 * back through voicePath as a new voice message.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

public class StageController : MonoBehaviour {

    public GameObject BackButton;

    public AudioSource audiosound;

    public GameObject ChatMessagePre;
    public GameObject SystemMessagePre;
    public GameObject TalkMessagePre;
    public GameObject PicMessagePre;

    public GameObject ChatParent;
    public GameObject TalkButton;

    //以下都是界面上的内容
    public GameObject SettingBtn;
    public BigPictureView BigPic;

	public Texture2D failDownPic;     // 下载图片失败显示的图片

    public StageSettingCtrl StageSettingPanel;
    //主界面各panel
    public SelectReport ReportPanel;
    public ReportSucess ReportSucessPanel;

    public UILabel NameLabel;
    /// <summary>
    /// Static, so it keeps its value across scene loads. When it is null, CheckRoom sends the
    /// player back to the room list.
    /// </summary>
    public static ChatRoom CurrentRoom;

    AndroidJavaObject jo;

    void Start() {
        CheckRoom();
        AddEvent();
        // Run through Invoke instead of directly, so the panels are hidden after Start has
        // returned.
        Invoke("Close",0.001f);
        
    }

    /// <summary>
    /// Vertical position for the next message: starting at 160, the second lands at -10 and the
    /// third at -180.
    /// </summary>
    int PosY = 160;
    void GetPic(string Head, string PicUrl,Color color) {
        GameObject go = NGUITools.AddChild(ChatParent, PicMessagePre);
        PicInStage picInstage = go.GetComponent<PicInStage>();
        // Each picture sits at x -156 and the current PosY, with its head circle and background
        // tinted by color.
        go.transform.localPosition = new Vector3(-156, PosY, 0);
        picInstage.HeadCircle.color = color;
        picInstage.PicBG.color = color;
        picInstage.Url = PicUrl;
        UIEventListener.Get(picInstage.Pic.gameObject).onClick = OnClickPic;

        StartCoroutine(WaitPicture(PicUrl, picInstage.Pic,picInstage,picInstage.Loading));

        PosY -= 170;
    }

    void GetVoice(string Head, string Url, Color color) {
        GameObject go = NGUITools.AddChild(ChatParent, TalkMessagePre);
        TalkInStage TalkInstage = go.GetComponent<TalkInStage>();
        go.transform.localPosition = new Vector3(-156, PosY, 0);
        TalkInstage.HeadCircle.color = color;
        TalkInstage.PicBG.color = color;
        TalkInstage.Url = Url;

        PosY -= 170;
    }
    /// <summary>
    /// isTrue is set by WaitPicture, true after a successful load and false after an error.
    /// </summary>
    void OnClickPic(GameObject go) {
        PicInStage picInStage = go.GetComponentInParent<PicInStage>();

        if (picInStage.isTrue) {
            BigPic.Pic.mainTexture = go.GetComponent<UITexture>().mainTexture;
            BigPic.gameObject.SetActive(true);

            // Starts at zero scale and grows to full size over 0.2 seconds through iTween.
            BigPic.transform.localScale = new Vector3(0, 0, 0);
            iTween.ScaleTo(BigPic.gameObject,new Vector3(1,1,1),0.2f);
        } else {
            picInStage.Loading.SetActive(true);
            StartCoroutine(WaitPicture(picInStage.Url, picInStage.Pic, picInStage,picInStage.Loading));
        }
    }

    void OnClickBigPicBG(GameObject go) {
        BigPic.gameObject.SetActive(false);
    }
    IEnumerator WaitPicture(string PicUrl, UITexture tex,PicInStage pic,GameObject loading) {
        // The cache name is the text after the last '/'. For ".../abc.jpg" the file is
        // persistentDataPath/abc.jpg, so two URLs ending in the same name share one file.
        int FileNameIndex = PicUrl.LastIndexOf('/');
        string FileSaveName = PicUrl.Substring(FileNameIndex + 1);
        string FileLocalPath = Application.persistentDataPath + "/" + FileSaveName;
        // A cached file is read through a file URL instead of the network.
        WWW www = new WWW((File.Exists(FileLocalPath) == true) ? "file:///" + FileLocalPath : PicUrl);
        yield return www;

		// The loading indicator is hidden on both success and failure.
		loading.SetActive (false);
        //download the file judge whether it is timeout.
        if (www.error != null) {
			// On error the failDownPic fallback is shown, isTrue stays false so a tap retries, and
			// nothing is written to disk.
			tex.mainTexture = failDownPic;
            pic.isTrue = false;
            www.Dispose();
            yield break;
        }

        pic.isTrue = true;
        tex.mainTexture = www.texture;
        byte[] bytes = www.bytes;                           // 获取字节流
        // The file is written again even when the bytes were read from the cache.
        File.WriteAllBytes(FileLocalPath, bytes);            // 进行存储
        //释放
        www.Dispose();
	}

    /// <summary>
    /// Press and release each fetch the current Android activity and pass it this object's name, so
    /// the native recorder can reply to voicePath.
    /// </summary>
    void OnPressTalkButton(GameObject go, bool IsDown) {
        if (IsDown) {
            NGUIDebug.Log("开始录音");
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");//找到类
            jo = jc.GetStatic<AndroidJavaObject>("currentActivity");//获取当前Activity
            jo.Call("setAndroidGameObject", name);//传值
            jo.Call("startVoice");
        } else {
            NGUIDebug.Log("结束录音");
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");//找到类
            jo = jc.GetStatic<AndroidJavaObject>("currentActivity");//获取当前Activity
            jo.Call("setAndroidGameObject", name);//传值
            jo.Call("stopVoice");
        }
    }

    /// <summary>
    /// Called from native code with the recorded file's path. It always uses the same fixed color
    /// as the last case in Update.
    /// </summary>
    void voicePath(string path) {
        Color randomColor = new Color(255 / 255f, 151 / 255f, 253 / 255f);
        GetVoice(string.Empty, path,randomColor);
    }


	void Update () {
        if (Input.GetKeyUp(KeyCode.P)) {
            Color randomColor = new Color();
            // With int arguments Random.Range(0,4) returns 0 to 3, so one of the four cases is
            // always taken and default is never reached.
            switch (UnityEngine.Random.Range(0,4)) {
                case 0:
                    randomColor = new Color(178 / 255f, 243 / 255f, 109 / 255f);
                    break;
                case 1:
                    randomColor = new Color(143 / 255f, 235 / 255f, 255 / 255f);
                    break;
                case 2:
                    randomColor = new Color(255 / 255f, 222 / 255f, 132 / 255f);
                    break;
                case 3:
                    randomColor = new Color(255 / 255f, 151 / 255f, 253 / 255f);
                    break;
                default:
                    break;
            }
            // Pressing P adds a test picture message from a fixed remote image.
            GetPic(string.Empty, "http://pic3.178.com/910/9109517/month_1512/8546b7b63cab059a7f14f437a7d8dd23.jpg",randomColor);
        }
    }

    void BackScene(GameObject go) {
        // Closes the room before leaving the scene.
        ChatRoomManager.Instance.Close();
        // Returns to MessageScene only when that was the previous level; any other origin leads to
        // the room list.
        if (AppController.LastLevelName == "MessageScene") {
            AppController.LoadLevel("MessageScene");
        } else {
            AppController.LoadLevel("RoomListScene");
        }
    }

    void ClickSettingBtn(GameObject go) {
        // The settings panel slides in from x 650 at z -600; only the end z is scaled by the
        // root's z scale.
        AppController.Instance.WaitMoveInPanel(StageSettingPanel.gameObject, new Vector3(650, 0, -600), new Vector3(0, 0, -600 * this.transform.root.localScale.z), 0.2f);
    }

    void AddEvent() {

        UIEventListener.Get(BigPic.PicBG).onClick = OnClickBigPicBG;

        UIEventListener.Get(TalkButton).onPress = OnPressTalkButton;

        UIEventListener.Get(BackButton).onClick = BackScene;
        UIEventListener.Get(SettingBtn).onClick = ClickSettingBtn;
    }

    public UIPanel StageSettingUIPanel;
    public UIPanel SettingTopPanel;
    public UIPanel SettingPanel;

    public UIPanel MemberListPanel;
    public UIPanel MemberTopPanel;
    public UIPanel MemberPanel;

    public UIPanel ReportUIPanel;
    public UIPanel ReportTopPanel;
    public UIPanel ReportSettingPanel;

    public UIPanel SucessPanel;
    public UIPanel SucessTopPanel;
    public UIPanel SucessSettingPanel;

    /// <summary>
    /// Panel depths: stage settings 4 to 6, member list 8 to 10 (its top at 10, above the list at
    /// 9), report 8 to 10, success 11 to 13. The member list and report panels share depths 8 to
    /// 10.
    /// </summary>
    void Close() {
        StageSettingPanel.gameObject.SetActive(false);
        ReportPanel.gameObject.SetActive(false);
        ReportSucessPanel.gameObject.SetActive(false);
        MemberListPanel.gameObject.SetActive(false);
        StageSettingUIPanel.depth = 4;
        SettingTopPanel.depth = 5;
        SettingPanel.depth = 6;
        MemberListPanel.depth = 8;
        MemberTopPanel.depth = 10;
        MemberPanel.depth = 9;
        ReportUIPanel.depth = 8;
        ReportTopPanel.depth = 9;
        ReportSettingPanel.depth = 10;
        SucessPanel.depth = 11;
        SucessTopPanel.depth = 12;
        SucessSettingPanel.depth = 13;
    }

    void CheckRoom() {
        if (CurrentRoom == null) {
            Debug.LogError("请检查当前房间号");
            AppController.LoadLevel("RoomListScene");
        }else {

            // The name and background, loaded from CurrentRoom.RoomBG into StageBG, are set only
            // when a room exists.
            NameLabel.text = CurrentRoom.Name;
            AppController.Instance.LoadTexture(StageBG, CurrentRoom.RoomBG, 3);
            Debug.Log("进入了房间： " + CurrentRoom.Name);
        }
    }

    public UITexture StageBG;
}
