/*
 * Holds inspector-set references to the menu buttons (account, new message, help, about, delete
 * message, exit) and a notice object.
 */
using UnityEngine;

public class MainView : MonoBehaviour {

	public GameObject AccountButton;
	public GameObject NewMessageButton;
	public GameObject HelpButton;
	public GameObject AboutButton;
	public GameObject DeleteMessageButton;
	public GameObject ExitButton;

    public GameObject Notice;
}
