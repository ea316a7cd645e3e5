/*
 * Destroys its own game object once its local height reaches -500 or lower.
 */
using UnityEngine;

public class DelteWallChat : MonoBehaviour {

	void FixedUpdate () {
        if(this.transform.localPosition.y <= -500f)
        {
            Destroy(this.gameObject);
        }
	}
}
