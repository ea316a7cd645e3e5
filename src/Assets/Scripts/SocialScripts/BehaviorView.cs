/*
 * Builds a grid of behavior buttons from AppController's BehaviorDictionary. Clicking a button
 * sends a chat line naming the behavior, both to the server and to the chat controller, then
 * starts a shared cooldown and a paired animation. PlayActionAnim swaps clips into the override
 * controllers of the local and opponent models and fires their triggers; because it is public with
 * an iambe flag, it can also play the receiving side. isCooling blocks clicks during the cooldown,
 * and isActing blocks overlapping animations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BehaviorView : MonoBehaviour 
{
    public GameObject BehaviorPre;
    public GameObject BehaviorParent;
    public UIAtlas BehaviorAtlas;
    public GameObject CloseBG;
    public ChatController MainController;

    /// <summary>
    /// Cooldown length in seconds, shared by every button at once.
    /// </summary>
    public int CDTime = 5;
    /// <summary>
    /// Coin balance recorded just before a send, so ChangeCallBack can show the difference.
    /// </summary>
    private int fcoin;

    /// <summary>
    /// Cooldown overlay sprites, one per button, in the order the dictionary yields its values.
    /// </summary>
    private List<UISprite> ActionIconList = new List<UISprite>();

    public bool isActing = false;
    private bool isCooling = false;

    private int sp;

	// Use this for initialization
	void Start ()
    {
        Init();
    }

    /// <summary>
    /// Buttons are placed four per row, 150 apart, starting at (-230, 160): the first row sits at x
    /// -230, -80, 70 and 220. After every fourth button x returns to -230 and y drops by 160, so
    /// the fifth button sits at (-230, 0).
    /// </summary>
    private void Init()
    {
        foreach (Transform child in BehaviorParent.transform)
        {
            Destroy(child.gameObject);
        }
        int x = -230;
        int y = 160;
        int n = 0;
        ActionIconList.Clear();
        foreach (BehaviorInfo temp in AppController.Instance.BehaviorDictionary.Values)
        {
            GameObject obj = NGUITools.AddChild(BehaviorParent, BehaviorPre);
            BehaviorPrefab node = obj.GetComponent<BehaviorPrefab>();
            obj.transform.localPosition = new Vector3(x, y, 0);
            // The object name holds the behavior ID so OnClickBehavior can parse it back with
            // int.Parse.
            obj.name = temp.ID.ToString();
            UIEventListener.Get(obj).onClick = OnClickBehavior;
            node.Name.text = temp.Name;
            node.Icon.spriteName = temp.AnimationID;
            ActionIconList.Add(node.CDCircle);
            n++;
            if (n % 4 > 0)
            {
                x += 150;
            }

            if (n % 4 == 0)
            {
                x = -230;
                y -= 160;
            }
        }
    }

    private void OnClickBehavior(GameObject go)
    {
        if (isCooling)
        {
            return;
        }
        MainController.OnClickExpression(null);
        int id = int.Parse(go.name);
        BehaviorInfo info = AppController.Instance.BehaviorDictionary[id];
		// Random.Range with int arguments returns 0 or 1, so each prefix is picked about half the
		// time.
		string chatcont = (Random.Range(0, 2) == 0 ? "巴拉拉能量！" : "吃我一招") + info.Name + "之术!";
		// The balance is read before SendChat so that the later callback can compute what the send
		// changed.
		fcoin = DataManager.player.GetFCoin();
		NetworkManager.Instance.SendChat(ChangeCallBack, ErrorCallBack, ChatController.ChatInfo.player.GetPlayerID(), chatcont, info.ID, 0);
        MainController.MessageLabel.value = chatcont;
        MainController.SendMessage(chatcont, info.ID, 0);
        StartCoroutine(StartCountDown());
        // iambe false gives the local model the "_1" clip and the "CanPVP" trigger, and gives the
        // opponent "_2" and "BePVP".
        StartCoroutine(PlayActionAnim(info.ID, false));
    }

    /// <summary>
    /// Ends at once if an animation is already running. The opponent's gender is inferred from
    /// whether the PVPModel's name contains "Female". Clip keys are a sex letter, then AnimationID,
    /// then a suffix; for example, a male local player with iambe false looks up "M" + AnimationID
    /// + "_1" in MaleAnimDic.
    /// </summary>
    public IEnumerator PlayActionAnim(int ActionID, bool iambe)
    {
        if (isActing)
        {
            yield break;
        }

        isActing = true;
        BehaviorInfo info = AppController.Instance.BehaviorDictionary[ActionID];
        int Gender = MainController.PVPModel.gameObject.name.Contains("Female") ? 2 : 1;
        string eneSex = Gender == 1 ? "M" : "F";
        string mySex = DataManager.player.IsMale() ? "M" : "F";
        string EnemyAnimName = eneSex + info.AnimationID + (iambe ? "_1" : "_2");
        string MyAnimName = mySex + info.AnimationID + (iambe ? "_2" : "_1");
        bool myAnim = false;
        bool eneAnim = false;
        AnimationClip myClip = null;
        AnimationClip eneClip = null;
        string eneName = string.Empty;
        string myName = string.Empty;
        PlayerAnimCtrl myModel = MainController.MyModel.GetComponent<PlayerAnimCtrl>();
        AnimatorOverrideController myOvrCtrl = myModel.OvrAnimCtrl;
        PlayerAnimCtrl eneModel = MainController.PVPModel.GetComponent<PlayerAnimCtrl>();
        AnimatorOverrideController eneOvrCtrl = eneModel.OvrAnimCtrl; 

        // A clip that is found goes into override slot "PVP001" when iambe is false, or "PVP002"
        // when it is true; the opponent gets the other slot.
        if ((mySex == "M" ? DataManager.Instance.MaleAnimDic : DataManager.Instance.FemaleAnimDic).ContainsKey(MyAnimName))
        {
            myClip = (mySex == "M" ? DataManager.Instance.MaleAnimDic : DataManager.Instance.FemaleAnimDic)[MyAnimName];
            myOvrCtrl["PVP00" + (iambe ? "2" : "1")] = myClip;
            myName = (iambe ? "Be" : "Can") + "PVP";
            myAnim = true;
        }
        if ((eneSex == "M" ? DataManager.Instance.MaleAnimDic : DataManager.Instance.FemaleAnimDic).ContainsKey(EnemyAnimName))
        {
            eneClip = (eneSex == "M" ? DataManager.Instance.MaleAnimDic : DataManager.Instance.FemaleAnimDic)[EnemyAnimName];
            eneOvrCtrl["PVP00" + (iambe ? "1" : "2")] = eneClip;
            eneName = (iambe ? "Can" : "Be") + "PVP";
            eneAnim = true;
        }

        float longtime = 0;
        float myTime=0;
        float eneTime=0;
        if (myAnim)
        {
            myTime = myClip.length;
        }

        if (eneAnim)
        {
            eneTime = eneClip.length;
        }

        // How long isActing stays set after the triggers: the longer of the two clip lengths, 5
        // when neither clip exists or both are zero, and capped at 10. For example, clips of 3.2
        // and 12 give 10.
        longtime = Mathf.Max(myTime, eneTime);
        if (longtime == 0)
        {
            longtime = 5;
        }

        if (longtime > 10)
        {
            longtime = 10;
        }

        // The half-second wait happens only when at least one clip was found.
        if (myAnim||eneAnim)
        {
            yield return new WaitForSeconds(.5f);
        }

        if (myAnim)
        {
            myModel.AnimCtrl.SetTrigger(myName);
            myModel.ActionID = ActionID;
            myModel.isMe = true;
            // A zero-length clip still reports an AnimTime of 3.
            myModel.AnimTime = myClip.length > 0 ? myClip.length : 3;
            StartCoroutine(SetAnimFalse(myClip.length, myModel.AnimCtrl, myName));
        }
        else
        {
            myModel.ActionID = ActionID;
            myModel.isMe = true;
            myModel.CheckAnimMove();
        }
        myModel.imBe = iambe;
        if (eneAnim)
        {
            eneModel.AnimCtrl.SetTrigger(eneName);
            eneModel.ActionID = ActionID;
            eneModel.isMe = false;
            eneModel.AnimTime = eneClip.length > 0 ? eneClip.length : 3;
            StartCoroutine(SetAnimFalse(eneClip.length, eneModel.AnimCtrl, eneName));
        }
        else
        {
            eneModel.ActionID = ActionID;
            eneModel.isMe = false;
            eneModel.CheckAnimMove();
        }
        eneModel.imBe = iambe;

        yield return new WaitForSeconds(longtime);

        isActing = false;
    }

    IEnumerator SetAnimFalse(float time, Animator anim, string name)
    {
        yield break;
    }

    /// <summary>
    /// Shows every overlay at full fill, then every 0.05 s lowers each by 0.05 / CDTime, so they
    /// empty over CDTime seconds. With CDTime 5 this is 100 steps of 0.01. At the end the overlays
    /// are hidden and clicks are allowed again.
    /// </summary>
    private IEnumerator StartCountDown()
    {
        float curCd = CDTime;
        isCooling = true;
        foreach (UISprite s in ActionIconList)
        {
            s.gameObject.SetActive(true);
            s.fillAmount = 1;
        }

        while (curCd > 0)
        {
            yield return new WaitForSeconds(.05f);
            foreach (UISprite s in ActionIconList)
            {
                s.fillAmount -= .05f / CDTime;
            }
            curCd -= .05f;
        }

        foreach (UISprite s in ActionIconList)
        {
            s.gameObject.SetActive(false);
        }
        isCooling = false;
    }

    /// <summary>
    /// Passes the balance change since the send to CoinJump; for example, 120 before and 125 now
    /// gives 5.
    /// </summary>
    private void ChangeCallBack()
    {
        MainController.CoinJump(DataManager.player.GetFCoin()-fcoin);
    }

	/// <summary>
	/// A failed send is only logged; the cooldown and animation already started keep running.
	/// </summary>
	void ErrorCallBack(short errorcode)
	{
		Debug.Log(errorcode);
	}
}
