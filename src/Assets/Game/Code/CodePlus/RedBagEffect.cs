/*
 * Pulses the scale by 0.01 every fixed step, growing to about 1.2 and then shrinking to about
 * 0.85. Y copies x, z stays 1, and the pulse starts by shrinking.
 */
using UnityEngine;

public class RedBagEffect : MonoBehaviour 
{
	Vector3 ThisScale;
	bool IsAdd = false;
	void FixedUpdate () 
	{
		ThisScale = gameObject.transform.localScale;
		if(IsAdd)
		{
			gameObject.transform.localScale = new Vector3(ThisScale.x + 0.01f,ThisScale.x + 0.01f,1);
			if(ThisScale.x >= 1.2)
			{
				IsAdd = false;
			}
		}
		else
		{
			gameObject.transform.localScale = new Vector3(ThisScale.x - 0.01f,ThisScale.x - 0.01f,1);
			if(ThisScale.x <= 0.85)
			{
				IsAdd = true;
			}
		}
	}
}
