/*
 * Turns a press and release on this object's collider, with little pointer movement, into a tap:
 * the parent briefly grows to 1.1 and back, and MainController is asked to move from the parent's
 * position in the direction keyed by this object's name.
 */
using UnityEngine;
using System.Collections;

public class MianSceneBuild : MonoBehaviour 
{
	public MainSceneController MainController;


	private Vector3 MousePos;
	private Vector3 MouseUpPos;
	void OnMouseDown()
	{
		MousePos = Input.mousePosition;
	}
	void OnMouseUp()
	{
		MouseUpPos = Input.mousePosition;
		// A tap needs every axis to differ by under 20 pixels, so down (100,100) and up (115,90)
		// passes, while up (125,100) counts as a drag.
		if(MousePos.x < MouseUpPos.x + 20.0f && MousePos.x > MouseUpPos.x - 20.0f && MousePos.y < MouseUpPos.y + 20.0f && MousePos.y > MouseUpPos.y - 20.0f &&MousePos.z < MouseUpPos.z + 20.0f && MousePos.z > MouseUpPos.z - 20.0f)
		{
			StartCoroutine(WaitChangeScale());
			MainController.CanMove(gameObject.transform.parent.localPosition,MainController.DirectionDic[gameObject.name],gameObject.name);
		}
	}
	IEnumerator WaitChangeScale()
	{
		GameObject TemParent = gameObject.transform.parent.gameObject;
		iTween.ScaleTo(TemParent,new Vector3(1.1f,1.1f,1.1f),0.3f);
		yield return new WaitForSeconds(0.3f);
		iTween.ScaleTo(TemParent,new Vector3(1.0f,1.0f,1.0f),0.3f);
	}
}
