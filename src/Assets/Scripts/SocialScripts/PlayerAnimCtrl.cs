/*
 * Plays one model's part in a two-person interaction. ActionID selects a behaviour from
 * AppController's table; the model moves to its place, gets an effect and a prop under named
 * nodes, and has its face texture swapped for a while; then the effect and prop are destroyed and
 * the model moves back. isMe and imBe together decide whether this model uses the initiator's My*
 * settings or the receiver's Ene* settings. AppController, DataManager and ConfigManager instances
 * must already exist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//人物模型动作控制（非舞台模型）
public class PlayerAnimCtrl : MonoBehaviour
{
    public Animator AnimCtrl;
    public AnimatorOverrideController OvrAnimCtrl;
    public int ActionID;
    public bool isMe;
    public bool imBe;
    /// <summary>
    /// When above zero, AnimTime replaces the table's Time as the wait before cleanup, but only
    /// when BackTime is not set.
    /// </summary>
    public float AnimTime;

    void Awake()
    {
        if (AnimCtrl == null)
        {
            AnimCtrl = GetComponent<Animator>();
        }
        //每个模型一份覆盖控制器
        OvrAnimCtrl = new AnimatorOverrideController();
        OvrAnimCtrl.runtimeAnimatorController = AnimCtrl.runtimeAnimatorController;
        AnimCtrl.runtimeAnimatorController = OvrAnimCtrl;
    }

    //动画事件（t = 0）或直接调用
    public void CheckAnimMove()
    {
        BehaviorInfo info;
        // An unknown ActionID, or a behaviour without action data, does nothing.
        if (!AppController.Instance.BehaviorDictionary.TryGetValue(ActionID, out info) || info.ActionInfo == null)
        {
            return;
        }
        StartCoroutine(DoAction(info));
    }

    IEnumerator DoAction(BehaviorInfo info)
    {
        //如动画事件（t = 0）晚一帧再定角色：调用方那时已设好 imBe
        yield return null;
        ActionEffectInfo act = info.ActionInfo;
        //发起方用 My*，被动方用 Ene*
        bool actor = isMe != imBe;
        // Chooses the woman's or the man's prop node from the object's name alone.
        bool female = gameObject.name.Contains("Female");
        // Taken before the move so that MoveBack can return the model to this spot.
        Vector3 backPos = transform.position;

        if (actor)
        {
            info.MyToPosition(gameObject, act.MoveTime);
        }
        else
        {
            info.EneToPosition(gameObject, act.MoveTime);
        }

        GameObject effect = Spawn(DataManager.Instance.ChatEffectDictionary, actor ? act.MyEffectName : act.EneEffectName,
            actor ? act.MyEffectParent : act.EneEffectParent, actor ? act.MyEffectPos : act.EneEffectPos);
        string itemParent = actor ? (female ? act.MyItemParentWoman : act.MyItemParentMan) : (female ? act.EneItemParentWoman : act.EneItemParentMan);
        GameObject item = Spawn(DataManager.Instance.ChatItemDictionary, actor ? act.MyItemName : act.EneItemName, itemParent, Vector3.zero);

        if (actor)
        {
            StartCoroutine(SetFace(act.MyFaceID, act.MyFaceStartTime, act.MyFaceLastTime));
        }
        else
        {
            StartCoroutine(SetFace(act.EneFaceID, act.EneFaceStartTime, act.EneFaceLastTime));
        }

        // Wait = BackTime if above 0, else AnimTime if above 0, else Time. For example, BackTime
        // 0, AnimTime 0 and Time 2.5 give a wait of 2.5 s.
        float time = AnimTime > 0 ? AnimTime : act.Time;
        yield return new WaitForSeconds(act.BackTime > 0 ? act.BackTime : time);

        if (effect != null)
        {
            Destroy(effect);
        }
        if (item != null)
        {
            Destroy(item);
        }
        info.MoveBack(gameObject, backPos);
    }

    //在指定节点下生成特效或道具
    private GameObject Spawn(Dictionary<string, GameObject> dic, string key, string parentName, Vector3 pos)
    {
        // Nothing is spawned when the key is empty or is not in the dictionary.
        if (string.IsNullOrEmpty(key) || dic == null || !dic.ContainsKey(key))
        {
            return null;
        }
        // If the parent name is empty or not found, the object is attached to the model's root.
        Transform parent = FindNode(transform, parentName);
        GameObject go = NGUITools.AddChild(parent != null ? parent.gameObject : gameObject, dic[key]);
        go.transform.localPosition = pos;
        return go;
    }

    private Transform FindNode(Transform t, string nodeName)
    {
        if (string.IsNullOrEmpty(nodeName))
        {
            return null;
        }
        // Depth-first search that returns the first match in child order. The starting transform
        // itself is never compared.
        foreach (Transform child in t)
        {
            if (child.name == nodeName)
            {
                return child;
            }
            Transform found = FindNode(child, nodeName);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    //表情：换脸部贴图，持续后恢复
    IEnumerator SetFace(int faceID, float startTime, float lastTime)
    {
        // A face id of 0 or less, or one missing from ItemInfoDictionary, leaves the face alone.
        if (faceID <= 0 || !ConfigManager.Instance.ItemInfoDictionary.ContainsKey(faceID))
        {
            yield break;
        }
        // FindChild with a plain name looks only at direct children, so the Face node must sit
        // right under the model.
        Transform face = transform.FindChild("Face");
        if (face == null)
        {
            yield break;
        }
        yield return new WaitForSeconds(startTime);
        // Reading .material gives this renderer its own material copy, so the swap shows on this
        // model only.
        Material mat = face.GetComponent<SkinnedMeshRenderer>().material;
        Texture old = mat.mainTexture;
        mat.mainTexture = Resources.Load<Texture2D>("Face/" + ConfigManager.Instance.ItemInfoDictionary[faceID].ItemID);
        yield return new WaitForSeconds(lastTime);
        mat.mainTexture = old;
    }
}
