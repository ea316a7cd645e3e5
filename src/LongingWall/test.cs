/*
 * Pressing P plays a quick pulse: the object scales to 1.2 over 0.1 s, then back to 1.0 over the
 * next 0.1 s.
 */
using UnityEngine;
using System.Collections;

public class test : MonoBehaviour {

	void Update () {
        if(Input.GetKeyDown(KeyCode.P))
        {
            
            StartCoroutine(WaitSc());
        }
	}

    IEnumerator WaitSc()
    {
        iTween.ScaleTo(gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.1f);
        yield return new WaitForSeconds(0.1f);
        iTween.ScaleTo(gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.1f);
        yield return new WaitForSeconds(0.1f); 
    }

}
