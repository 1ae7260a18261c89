/*
 * Picks a background music clip from the player's distance and cross-fades to it. A coroutine
 * checks the player once a second, maps the distance to a clip index through bgChangePoint, and
 * calls Switch when the index changes. Switch moves to the next AudioSource in sources and starts
 * the new clip quietly. Update then runs SmoothSound each frame until the fade settles.
 */
using UnityEngine;
using System.Collections;

public class BgSoundCtrl : MonoBehaviour {

	public AudioClip[] bgSoundDay;
	public AudioClip[] bgSoundNight;
	public float[] bgChangePoint;
	public AudioSource[] sources;
	int currentSoundSource = 0;
	int lastSoundSource = 0;
	
	int currentPlayedSound = -1;
	bool isNight = false;
	
	bool is_switching = false;
	public float dayTime;
	public float nightTime;
	
	public float smoothFator = 0.5F;
	
	// Use this for initialization
	void Start () {
		StartCoroutine("SoundManager");
	}
	
	IEnumerator SoundManager()
	{
		while ( true )
		{
			if ( BikeManager.manager != null )
			{
				MBike p = BikeManager.manager.GetPlayer();
				
				if ( p!= null )
				{
					float dis = p.CurrentDistance;
					int curPlay = GetCurrentPlaySound(dis);
					
					if ( curPlay != currentPlayedSound || shouldSwitchDayNight() )
					{
						Switch(curPlay);
					}
				}
			}
			
			yield return new WaitForSeconds(1);
		}
	}
	
	bool shouldSwitchDayNight()
	{
		return false;
	}
	
	/// <summary>
	/// Scans the thresholds from the last down to index 1 and returns the first one the distance
	/// exceeds. Index 0 is the fallback, so bgChangePoint[0] is never compared. With points {0,
	/// 500, 1200}, a distance of 800 gives 1.
	/// </summary>
	int GetCurrentPlaySound( float dis  )
	{
		int l = bgChangePoint.Length - 1;
		for ( int i = l; i > 0 ; i--)
		{
			if ( dis > bgChangePoint[i] ) return i;
		}
		
		return 0;
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if ( is_switching ) SmoothSound();
	}
	
	public void Switch( int idx )
	{
		lastSoundSource = currentSoundSource;
		currentSoundSource ++;
		currentSoundSource %= sources.Length;
		
		if (isNight )
		{
			sources[currentSoundSource].clip = bgSoundNight[idx];
		}
		else
		{
			sources[currentSoundSource].clip = bgSoundDay[idx];
		}
		
		sources[currentSoundSource].volume = 0.1F;
		sources[currentSoundSource].Play();
		
		is_switching = true;
		
		currentPlayedSound = idx;
	}
	
	void SmoothSound()
	{
		sources[lastSoundSource].volume = Mathf.Lerp(sources[lastSoundSource].volume,0,smoothFator*Time.deltaTime);
		sources[currentSoundSource].volume = Mathf.Lerp(sources[currentSoundSource].volume,1,smoothFator*Time.deltaTime);
		
		if ( sources[lastSoundSource].volume < 0.1F ) sources[lastSoundSource].Stop();
		if ( sources[currentSoundSource].volume >= 0.9F && ! sources[lastSoundSource].isPlaying )
		{
			sources[currentSoundSource].volume = 1;
			is_switching = false;
		}
	}
}
