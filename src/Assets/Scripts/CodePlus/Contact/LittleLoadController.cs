/*
 * Shows a loading spinner. Go shows the object and restarts the rotation, and Stop sets a flag
 * that ends the rotation and hides the object.
 */
using UnityEngine;
using System.Collections;

public class LittleLoadController : MonoBehaviour 
{
	public Transform MovingSprite;
	private bool stop;
	
	public void Go()
	{
		stop=false;
		gameObject.SetActive(true);
		StopCoroutine("Rotate");
		StartCoroutine("Rotate");
	}
	public void Stop()
	{
		stop=true;
	}
	IEnumerator Rotate()
	{
		MovingSprite.localRotation=Quaternion.identity;
		float z=0f;
		while(!stop)
		{
			// The sprite steps 45 degrees every 0.075 s, so one full turn takes 0.6 s.
			yield return new WaitForSeconds(0.075f);
			MovingSprite.localRotation=Quaternion.Euler(new Vector3(0f,0f,z));
			z-=45f;
			if(Mathf.CeilToInt(z)==-360)
			{
				z=0f;
			}
		}
		gameObject.SetActive(false);
	}
}
