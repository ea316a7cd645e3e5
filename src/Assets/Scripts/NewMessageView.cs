/*
 * Shows and toggles two switches, voice and shake, stored in PlayerPrefs as 1 for on and 2 for
 * off. Start lays out each switch from its stored value, or writes a default if none exists (voice
 * on, shake off), and then hooks up the clicks. A click slides the knob with iTween and flips the
 * stored value and collider offset at once. ChangeBG swaps the background sprite when the tween
 * completes.
 */
using UnityEngine;

public class NewMessageView : MonoBehaviour {

    public GameObject BackButton;
    public GameObject VoiceBtn,ShakeBtn;
    public UISprite VoiceSprite,ShakeSprite;
    private bool bSetVoice;
    void Start () {
        if (PlayerPrefs.HasKey("Voice")) {
            var OnVoice = PlayerPrefs.GetInt("Voice") == 1 ? true : false;
            // The knob sits at x 530 when on and 485 when off. The collider centre is -20 when on
            // and +20 when off, and any stored value other than 1 counts as off.
            VoiceBtn.transform.localPosition = OnVoice?new Vector3(530,0,0):new Vector3(485,0,0);
            VoiceSprite.spriteName = OnVoice ? "UIPublic_SliderOn_BG" : "UIPublic_SliderOff_BG";
            float centerX = PlayerPrefs.GetInt("Voice") == 1 ? -20f : 20f;
            VoiceBtn.GetComponent<BoxCollider>().center = new Vector3(centerX, 0);
        } else {
            VoiceBtn.transform.localPosition = new Vector3(530, 0, 0);
            VoiceSprite.spriteName = "UIPublic_SliderOn_BG";
            VoiceBtn.GetComponent<BoxCollider>().center = new Vector3(-20f, 0);
            PlayerPrefs.SetInt("Voice", 1);
        }
        if (PlayerPrefs.HasKey("Shake")) {
            bool OnShake = PlayerPrefs.GetInt("Shake") == 1 ? true : false;
            ShakeBtn.transform.localPosition = OnShake ? new Vector3(530, 0, 0) : new Vector3(485, 0, 0);
            ShakeSprite.spriteName = OnShake ? "UIPublic_SliderOn_BG" : "UIPublic_SliderOff_BG";
            float centerX = PlayerPrefs.GetInt("Shake") == 1 ? -20f : 20f;
            ShakeBtn.GetComponent<BoxCollider>().center = new Vector3(centerX, 0);
        } else {
            ShakeBtn.transform.localPosition = new Vector3(485, 0, 0);
            ShakeSprite.spriteName = "UIPublic_SliderOff_BG";
            ShakeBtn.GetComponent<BoxCollider>().center = new Vector3(20f, 0);
            PlayerPrefs.SetInt("Shake", 2);
        }
        AddEvent();
    }

    void AddEvent()
    {
        UIEventListener.Get(VoiceBtn).onClick = ClickSetBtn;
        UIEventListener.Get(ShakeBtn).onClick = ClickSetBtn;
    }
    void ClickSetBtn(GameObject go)
    {
       // bSetVoice records which switch was clicked, so ChangeBG, called later by iTween, updates
       // the matching sprite.
       bSetVoice = go == VoiceBtn;
       string Key = bSetVoice ? "Voice" : "Shake";
       // The target x is read before the value flips: a switch that is on (1) moves to 485, and
       // one that is off moves to 530.
       iTween.MoveTo(go, iTween.Hash("x", PlayerPrefs.GetInt(Key) == 1 ? 485f : 530f, "time", 0.1f, "islocal", true, "oncomplete", "ChangeBG", "oncompletetarget", gameObject));
       // The value flips between 1 and 2. The collider centre below is computed from the new
       // value.
       PlayerPrefs.SetInt(Key, PlayerPrefs.GetInt(Key) == 1 ? 2 : 1);
       float centerX = PlayerPrefs.GetInt(Key) == 1 ? -20f : 20f;
       go.GetComponent<BoxCollider>().center = new Vector3(centerX, 0);
    }

    void ChangeBG()
    {
        if (bSetVoice)
        {
            VoiceSprite.spriteName = PlayerPrefs.GetInt("Voice") == 1 ? "UIPublic_SliderOn_BG" : "UIPublic_SliderOff_BG";
        }
        else
        {
            ShakeSprite.spriteName = PlayerPrefs.GetInt("Shake") == 1 ? "UIPublic_SliderOn_BG" : "UIPublic_SliderOff_BG";
        }
    }
}
