/*
 * Shows a blinking road mark that destroys itself after about 0.7 seconds. On start it first stops
 * and destroys any mark still registered in AppController.Instance.MainRoadMark, so only the
 * newest mark is shown.
 */
using UnityEngine;
using System.Collections;

public class MouseDown : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		StartCoroutine("WaitBengda");
	}
	
	public void StopWait () 
	{
		StopCoroutine("WaitBengda");
		Destroy(gameObject);
	}
	
	IEnumerator WaitBengda()
	{


		GameObject Mtem = AppController.Instance.MainRoadMark;
		// A mark that already destroyed itself compares equal to null under Unity's object
		// equality, so it is skipped.
		if(Mtem != null)
		{
			MouseDown mtemd = Mtem.GetComponent<MouseDown>();
			if(mtemd != null)
			{
				mtemd.StopWait();
			}
			else
			{
				CantMouseDown cmtemd = Mtem.GetComponent<CantMouseDown>();
				cmtemd.StopWait();

			}
		}
		AppController.Instance.MainRoadMark = gameObject;


		UISprite TemSprite = gameObject.GetComponent<UISprite>();
		// Makes seven toggles at 0.1 s each, so a sprite starting as Pass1 ends on Pass2.
		for(int i = 0 ; i <= 6 ; i++)
		{
			TemSprite.spriteName = TemSprite.spriteName == "Pass1" ? "Pass2" : "Pass1";
			yield return new WaitForSeconds(0.1f);
		}
		Destroy(gameObject);
	}
	
}
