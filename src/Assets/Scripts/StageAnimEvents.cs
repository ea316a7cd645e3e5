/*
 * Runs one stage performer: on wake it loads a random male or female dance clip and a random music
 * track, fades that music in or out each fixed step while the Voice setting allows, and on finish
 * flags the parent and destroys itself.
 */
using UnityEngine;

public class StageAnimEvents : MonoBehaviour
{
	//	Accesible from inspector
	public AnimatorOverrideController OvrCtrl;
	public UpStageController Parent;
	
	//	state 
	private bool bVolumeUp = false;
	
	private float pauseUntil;
	private int pause;
	
	// Use this for initialization
	void Awake()
	{
		bool isMale = !this.name.Contains("Female");
		
		// Integer Random.Range excludes its upper bound, so this picks clip 1 to 3.
		OvrCtrl["BA001"] = Resources.Load<AnimationClip>("StageAnimations/"+(isMale?"Male/":"Female/")+"BA00" + Random.Range(1,4));
		// Picks track 0 to 16.
		audio.clip = Resources.Load<AudioClip>("Music/StageMusic" + Random.Range(0,17));
		gameObject.SetActive(false);
		gameObject.SetActive(true);
	}
	
	public void StartShowMusic()
	{
		bVolumeUp = true;
	}
	
	public void StopShowMusic()
	{
		bVolumeUp = false;
	}
	
	public void SetOver()
	{
		Parent.ShowOver = true;
		Destroy(gameObject);
	}

	public void SetAnim(int ActionID)
	{
		Animator Anim = GetComponent<Animator>();
		Anim.SetInteger("PA", Random.Range(1,6));
		Anim.SetInteger("EA", Random.Range(1,3));
	}
	
	void FixedUpdate()
	{
		// Music is handled when Voice is unset or set to 1.
		if(!PlayerPrefs.HasKey("Voice")||PlayerPrefs.GetInt("Voice")==1)
		{
			CheckVolume();
		}
	}
	
	
	void CheckVolume()
	{
		if(bVolumeUp==true)
		{
			if(!audio.isPlaying)
			{
				audio.Play();
				audio.volume = 0;
			}
			if(audio.volume<1)
			{
				// Volume rises by 0.02 each fixed step, so a fade-in from 0 takes 50 steps.
				audio.volume+=0.02f;
			}
		}
		else
		{
			// pause goes 0, then 1 (a one-second hold once volume first reaches 0.05 or less),
			// then 2. It is never reset, so the hold happens once per object.
			if(pause == 1)
			{
				if(Time.time<pauseUntil)
				{
					return;
				}
				else
				{
					pause = 2;
				}
			}
			else if(audio.volume>0)
			{
				audio.volume-=0.01f;
				if(audio.volume<=0.05f&&pause ==0)
				{
					pause = 1;
					pauseUntil = Time.time+1;
				}
			}
			else
			{
				audio.Stop();
			}
		}
	}
}
