/*
 * Shows the local player's profile card: Start fills the labels and head texture from
 * DataManager.player, spawns a male or female model and loads its avatar, then wires the click
 * handlers. Back slides this panel out and MainPanel in. Share captures the screen, plays a
 * white-out fade on FlickerImage and passes the saved file path to the native Android or iOS side.
 * Clicking the head flips between FrontParent and BackParent. HeadBtn must be set in Start before
 * Addevent runs, because Addevent registers a handler on it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PreviewCardview : MonoBehaviour
{
   /// <summary>
   /// 主视窗
   /// </summary>
   public GameObject MainPanel;
   public GameObject  BackButton;
   /// <summary>
   /// 分享按钮
   /// </summary>
   public GameObject ShareBtn;
   public GameObject FrontParent;
   public GameObject ModelParent;

   public UITexture Head;
   private GameObject HeadBtn;
   public UILabel NameLabel;
   public UISprite SexSprite;
   public UILabel FavourLabel;
   public UILabel UnFavourLabel;
   public UILabel FansLabel;

   public PlayerAnimCtrl ModelAnimCtrl;
   #region BackParent
   public GameObject BackParent;
   /// <summary>
   /// 昵称
   /// </summary>
   public UILabel NickNameLabel;
   /// <summary>
   /// 星座
   /// </summary>
   public UILabel ConstellationLabel;
   /// <summary>
   /// 性别
   /// </summary>
   public UILabel SexLabel;
   /// <summary>
   /// 地址
   /// </summary>
   public UILabel AdressLabel;
   #endregion
   public UISprite FlickerImage;

   private GameObject MyModel;
   // Use this for initialization
   void Start ()
   {
      // HeadBtn is private and not set in the inspector, so it has to be taken from Head here,
      // before Addevent registers its click handler.
      HeadBtn = Head.gameObject;
      Addevent();
      Init();
   }


   #region 初始化视图
   /// <summary>
   /// 初始化视图
   /// </summary>
   private void Init()
   {
      AppController.Instance.LoadTexture(Head, DataManager.player.GetHeadID(), 0, DataManager.player.GetGender());
      NameLabel.text = DataManager.player.GetNickname();
      bool Sex = DataManager.player.IsMale();
      SexSprite.spriteName = Sex ? "UIPublic_Icon_Male" : "UIPublic_Icon_Female";
      FansLabel.text = DataManager.player.GetFansNum().ToString();//设置粉丝数

      MyModel = NGUITools.AddChild(ModelParent, Sex ? DataManager.Instance.PVPMale : DataManager.Instance.PVPFemale);
      ModelAnimCtrl = MyModel.GetComponent<PlayerAnimCtrl>();
      // The model is spawned at local z 500 and moved back to the origin 0.5 s later by
      // WaitMoveMode. Invoke finds that method by its name string, so renaming the method silently
      // stops the move.
      MyModel.transform.localPosition = new Vector3(0f, 0f, 500);
      Invoke("WaitMoveMode", 0.5f);
      DataManager.Instance.LoadAvatar(ModelAnimCtrl.gameObject, DataManager.player.GetAvatarDic());

      NickNameLabel.text = DataManager.player.GetNickname();
      SexLabel.text = Sex ? "男" : "女";
      ConstellationLabel.text = AppController.Instance.ConstellationDic[DataManager.player.GetConstellation()];
      // Dashes in the location become spaces, so "A-B" is shown as "A B".
      AdressLabel.text = DataManager.player.GetLocation().Replace("-", " ");

   }

   private void WaitMoveMode()
   {
      MyModel.transform.localPosition = Vector3.zero;
   }
   #endregion
   #region 事件
   /// <summary>
   /// 事件
   /// </summary>
   private void Addevent()
   {
      UIEventListener.Get(BackButton).onClick = OnClickBackButton;//返回按钮
      UIEventListener.Get(ShareBtn).onClick = OnClickShareBtn;
      UIEventListener.Get(HeadBtn).onClick = ChangePart;//左右翻转
      
   }
   /// <summary>
   /// 点击返回按钮
   /// </summary>
   /// <param name="go"></param>
   private void OnClickBackButton(GameObject go)
   {
      // Only the outgoing offset is multiplied by the root's x scale. The incoming panel starts at
      // an unscaled -650, and both tweens run for 0.2 s.
      AppController.Instance.WaitMoveOutPanel(gameObject, Vector3.zero, new Vector3(650f * transform.root.localScale.x, 0f, 0f), 0.2f);
      AppController.Instance.WaitMoveInPanel(MainPanel, new Vector3(-650f, 0f, 0f), Vector3.zero, 0.2f);
   }
   /// <summary>
   /// 点击分享
   /// </summary>
   /// <param name="go"></param>
   private void OnClickShareBtn(GameObject go)
   {
      StartCoroutine(GetScreenshot());
   }
   #endregion
   private IEnumerator GetScreenshot()
   {
      // Waiting for the end of the frame lets rendering finish before the screen is read.
      yield return new WaitForEndOfFrame();
      string FilePath = string.Empty;
      Texture2D tex = AppController.Instance.ScreenShot(new Rect(0, 0, Screen.width, Screen.height), out FilePath);
      yield return new WaitForEndOfFrame();

      FlickerImage.alpha = 1f;
      // Alpha drops by 0.1 every 0.02 s, so the fade takes about ten steps. Float error can leave
      // a tiny remainder, which is why the value is set to 0 after the loop.
      while (FlickerImage.alpha > 0)
      {
         yield return new WaitForSeconds(0.02f);
         FlickerImage.alpha -= 0.1f;
      }
      FlickerImage.alpha = 0f;

      OriginController.Instance.ShareType = 1;
      OriginController.Instance.setGameObjectName(name, true);
      // Only Android and iOS receive the file path. On other platforms the capture and flash still
      // happen, but nothing else is done.
      if (Application.platform == RuntimePlatform.Android)
      {
         OriginController.Instance.jo.Call("transferPicToCamera", FilePath);
      }
      else if (Application.platform == RuntimePlatform.IPhonePlayer)
      {
         callIOS.transferPicToCamera(FilePath);
      }
   }

   #region 翻转
   /// <summary>
   /// 翻转
   /// </summary>
   /// <param name="go"></param>
   private void ChangePart(GameObject go)
   {
      // StopCoroutine with a string only stops coroutines that were started by the same string
      // name, as the next line does.
      StopCoroutine("ChangeSide");
      // Passes whether the front is showing right now. If it is (true), the front shrinks and the
      // back grows.
      StartCoroutine("ChangeSide", FrontParent.activeSelf);
   }


   /// <summary>
   /// 改变花饰翻转
   /// </summary>
   /// <param name="bfront"></param>
   /// <returns></returns>
   private IEnumerator ChangeSide(bool bfront)
   {
      UIButton Btn = HeadBtn.GetComponent<UIButton>();
      // Both faces are made active so that both scale tweens are visible. After 0.2 s the face
      // that shrank is deactivated.
      BackParent.SetActive(true);
      FrontParent.SetActive(true);
      // The head button stays disabled for the whole 0.2 s flip, so a second click cannot start
      // another flip partway through.
      Btn.isEnabled = false;
      iTween.ScaleTo(FrontParent, bfront ? Vector3.zero : Vector3.one, 0.2f);
      iTween.ScaleTo(BackParent, bfront ? Vector3.one : Vector3.zero, 0.2f);
      yield return new WaitForSeconds(0.2f);
      if (bfront)
      {
         FrontParent.SetActive(false);
      }
      else
      {
         BackParent.SetActive(false);
      }
      Btn.isEnabled = true;
   }
   #endregion
}
