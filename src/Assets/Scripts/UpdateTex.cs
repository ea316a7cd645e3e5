/*
 * Pages through four UICenterOnChild targets with horizontal mouse or touch swipes. Clicking
 * GOButton hides this object and stores 1 under the PlayerPrefs key "1".
 */
using UnityEngine;

public class UpdateTex : MonoBehaviour {
	public UICenterOnChild UIC;
	public GameObject[] TexTransForm = new GameObject[4];

	public GameObject GOButton;

	private Vector3 PosStart;
	private float PosChange;
	private int TexI;

	void Start () {
		UIEventListener.Get (GOButton).onClick = OnClickGoButton;
	}

	private void OnClickGoButton(GameObject go){
		Debug.Log ("返回啦");
		PlayerPrefs.SetInt ("1",1);
		gameObject.SetActive (false);
	}

	void Update () {
		if (Input.GetMouseButtonDown (0)) {
				PosStart = Input.mousePosition;
		} 

		if (Input.GetMouseButtonUp (0)) {
				PosChange = Input.mousePosition.x - PosStart.x;			
		} 

		// A drag more than 50 pixels right goes back one page and more than 50 left goes forward.
		// TexI stays within 0 to 3, and PosChange is cleared only when the page changes.
		if (PosChange > 50) {
			if (TexI <= 3 && TexI > 0 && UIC != null) {
					TexI--;
					PosChange = 0;
					UIC.CenterOn (TexTransForm [TexI].transform);
			}
		} else if (PosChange < -50) {
			if (TexI >= 0 && TexI < 3 && UIC != null) {
					TexI++;
					PosChange = 0;
					UIC.CenterOn (TexTransForm [TexI].transform);
			}
		}
	}
}
