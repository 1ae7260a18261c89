using UnityEngine;

/// <summary>
/// Plays one-shot start and stop sounds for riding.
/// </summary>
public class BikeSFX : MonoBehaviour {
	
	public AudioSource audioSource;
	public AudioClip startClip;
	public AudioClip stopClip;
	
	// Use this for initialization
	void Start () {
		
		// Overwrites any AudioSource set in the inspector.
		audioSource = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void StartRiding()
	{
		audioSource.PlayOneShot(startClip);
	}
	
	public void EndRiding()
	{
		audioSource.PlayOneShot(stopClip);
	}
}
