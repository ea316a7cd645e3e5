/*
 * Spins its object about the z axis at 200 degrees per second.
 */
using UnityEngine;

public class Loading : MonoBehaviour {

	void FixedUpdate () {
        transform.Rotate(Vector3.forward * Time.deltaTime * 200);
	}
}
