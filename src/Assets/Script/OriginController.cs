using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;


public class OriginController : MonoBehaviour {

	//小米统计ID和Key
	const string MiId = "MI_APP_ID_PLACEHOLDER";
	const string MiKey = "MI_APP_KEY_PLACEHOLDER";
	
	static OriginController _Instance;
	public AndroidJavaObject jo;
	public UITexture CustomHeadTex;
	public static OriginController Instance
	{
		get { return _Instance; }
		set { _Instance = value; }
	}


    public int ShareType;
    static string IconPath;
	void Awake()
	{
		DontDestroyOnLoad(gameObject);	
		// DontDestroyOnLoad runs before the duplicate check, so only the first instance survives
		// scene loads.
		if (_Instance != null && _Instance != this)
		{
			Destroy(this.gameObject);
			return;
		}
		_Instance = this;		
		// On Android this assigns jo, which initMiStatInterface below needs.
		setGameObjectName(this.name);

		string Channel = AppController.CurrentChannel.ToString();
		if (Application.platform == RuntimePlatform.Android)
		{
			jo.Call("initMiStatInterface", MiId, MiKey, Channel);
		}
	}
	
	public void setGameObjectName(string Name,bool bThis = false) 
	{

		// When bThis is true, Name is ignored and this object's name is used.
		string name = bThis?this.name:Name;


		if (Application.platform == RuntimePlatform.Android) 
		{
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			jo.Call("setAndroidGameObject", name);
		
		} 
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			callIOS.getGameObjectName(name);
		}
	}
	
	public void getDeviceToken(string str)
	{
		// Strips spaces and angle brackets, e.g. "<ab cd>" becomes "abcd".
		string tokenstr = str.Replace (" ", string.Empty);
		tokenstr = tokenstr.Replace ("<", string.Empty);
		tokenstr = tokenstr.Replace (">", string.Empty);

		PlayerPrefs.SetString ("Token", tokenstr);
		Debug.Log("DeviceToken:"+tokenstr);
	}


	public void getPhoto(string Path)
	{
        // Kept so ossSuccess can load the same file after the upload.
        IconPath = Path;
		// Points the native side back at this object, since a failed Request points it elsewhere.
		setGameObjectName(this.name, true);
		if (Application.platform == RuntimePlatform.Android) 
		{
			jo.Call("uploadIcon", Path);
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			callIOS.uploadIcon(Path);
		}
    }

    public void ossSuccess(string Result)
    {
        DataManager.player.SetHeadID(Result);
        StartCoroutine(SaveMyFace(IconPath));
    }

    public void ossFail(string Result)
    {
		AppController.Instance.ShowTips("头像上传失败.");
    }

    public void ossException(string Result)
    {
        AppController.Instance.ShowTips("头像上传失败.");
    }

    IEnumerator SaveMyFace(string SourcePath)
    {
        Texture2D _tex;
        string FilePath = "file:///" + SourcePath;
        WWW www = new WWW(FilePath);
        yield return www;
        // On a failed load, the default head for the player's gender is used.
        if (www.error != null)
        {
            AppController.Instance.ShowTips("头像下载失败.");
            string TexName = DataManager.player.IsMale() ? "UIPublic_Default_Male" : "UIPublic_Default_Female";
            _tex = (Texture2D)Resources.Load(TexName);
        }
        else
        {
            _tex = www.texture;
        }

        if (CustomHeadTex != null)
        {
            CustomHeadTex.mainTexture = _tex;
        }
    }

    public void sendpath(string Path)
    {
        UICamera.mainCamera.GetComponent<ShareController>().OneKeyShare(Path, ShareType);
    }

	void recvMessage(string str)
	{
	
	}

}
