using UnityEngine;

/// <summary>
/// Button hook that plays the shared click sound.
/// </summary>
public class ButtonSoundEffectSelected : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		
	}
	
	public void playSound() {

        StaticSoundMan.manager.ClickSFX();

	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
