/*
 * Each click shows one of ten random lines in Speak and loads a matching clip into the WA001 slot
 * of QieCtr. The clip then plays while the Animator's Active flag stays raised for three seconds.
 * The collider is disabled for that window, so further clicks are ignored until the animation
 * ends.
 */
using UnityEngine;
using System.Collections;

public class QieNiangController : MonoBehaviour 
{
	public UILabel Speak;
	public AnimatorOverrideController QieCtr;
	public Animator QieAni;
	// Use this for initialization
	void Start () 
	{
		// Replaces any Animator assigned to QieAni in the Inspector.
		QieAni = gameObject.GetComponent<Animator>();
	}
	
	void OnMouseDown()
	{
		// With integer arguments, Random.Range excludes the upper bound, so it returns 0 to 9 and
		// one of the ten cases always runs.
		switch(Random.Range(0,10))
		{
		case 0:
			Speak.text = "呵呵，我要去洗澡了。";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("Action/WA003");
			break;
		case 1:
			Speak.text = "把你的脏手拿开！";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("Action/WA010");
			break;
		case 2:
			Speak.text = "一百块都不给我 还想……";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("Action/WA005");
			break;
		case 3:
			Speak.text = "杀啊！突突突！";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("Action/WA001");
			break;
		case 4:
			Speak.text = "老王啊，来，快里边儿坐！";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("Action/WA007");
			break;
		case 5:
			Speak.text = "来看春晚啊~";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("Action/WA008");
			break;
		case 6:
			Speak.text = "里番更新啦！";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("Action/WA010");
			break;
		case 7:
			Speak.text = "你是一个好人。";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("ActionShy/IdleWomanShy");
			break;
		case 8:
			Speak.text = "瓜子 花生 爆米花~啤酒 饮料 矿泉水~";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("Action/WA011");
			break;
		case 9:
			Speak.text = "来不及解释了！上车！！";
			QieCtr["WA001"] = Resources.Load<AnimationClip>("Action/WA014");
			break;
		}

		StartCoroutine(WaitCollider());
	}
	IEnumerator WaitCollider()
	{
		Collider col = gameObject.GetComponent<Collider>();
		col.enabled = false;
		yield return new WaitForFixedUpdate();
		QieAni.SetBool("Active",true);
		yield return new WaitForSeconds(3f);
		QieAni.SetBool("Active",false);
		col.enabled = true;
	}
}
