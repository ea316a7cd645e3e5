/*
 * Holds inspector-set references to the back, service agreement and report buttons of an about
 * screen.
 */
using UnityEngine;

public class AboutView : MonoBehaviour {
    public GameObject BackButton;
    public GameObject ServiceAgreementBtn;
    public GameObject ReportBtn;
}
