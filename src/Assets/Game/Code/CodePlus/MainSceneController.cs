/*
 * Turns a tap on a building into a road mark and then that building's function. CanMove drops a
 * walkable or no-entry mark at the tapped position, and starts GoBuild only when clicks are
 * allowed and no move is pending. GoBuild waits 0.7 s for the mark to finish blinking, then calls
 * the MainSceneUI method for that direction. CanClick is turned back on by ClosePopup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//主场景：点击建筑，路标，进入对应功能
public class MainSceneController : MonoBehaviour
{
    public MainSceneUI SceneUI;
    public GameObject MarkParent;       //路标父节点
    public GameObject MarkPrefab;       //可通行路标 (MouseDown + UISprite)
    public GameObject CantMarkPrefab;   //不可通行路标 (CantMouseDown + UISprite)

    public bool CanClick = true;

    //建筑碰撞体名字 -> 功能
    public Dictionary<string, int> DirectionDic = new Dictionary<string, int>
    {
        { "MessageBuild", 0 },
        { "OptionBuild", 1 },
        { "FindBuild", 2 },
        { "ShopBuild", 3 },
        { "StageBuild", 4 },
        { "WallBuild", 5 }
    };

    private bool bMoving;

    public void CanMove(Vector3 pos, int direction, string buildName)
    {
        // GoBuild sets bMoving before its first yield, so a second tap during the wait gets a
        // no-entry mark and no second call.
        bool bGo = CanClick && !bMoving;
        GameObject mark = NGUITools.AddChild(MarkParent, bGo ? MarkPrefab : CantMarkPrefab);
        mark.transform.localPosition = pos;
        if (bGo)
        {
            StartCoroutine(GoBuild(direction));
        }
    }

    IEnumerator GoBuild(int direction)
    {
        bMoving = true;
        //等路标闪完
        yield return new WaitForSeconds(0.7f);
        bMoving = false;
        // Values 0 to 5 match DirectionDic; any other value does nothing.
        switch (direction)
        {
            case 0:
                SceneUI.ClickMessage();
                break;
            case 1:
                SceneUI.ClickOption();
                break;
            case 2:
                SceneUI.ClickFindButton();
                break;
            case 3:
                SceneUI.OnClickShopButton();
                break;
            case 4:
                SceneUI.OnClickStageButton();
                break;
            case 5:
                SceneUI.OnClickChatWallButton();
                break;
        }
    }

    //关闭红包弹窗（遮罩 Col 的按钮调用）
    public void ClosePopup()
    {
        SceneUI.Col.SetActive(false);
        SceneUI.CanGetMoney.SetActive(false);
        SceneUI.CantGetMoney.SetActive(false);
        CanClick = true;
    }
}
