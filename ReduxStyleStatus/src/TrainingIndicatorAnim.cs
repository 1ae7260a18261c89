/*
 * Pulses a row of indicator images: every TimeThred seconds all images return to normal scale and
 * the next one is enlarged to 1.1, stepping through them in turn. OnEnable resets the scales and
 * restarts at the first image.
 */
using UnityEngine;

public class TrainingIndicatorAnim : MonoBehaviour {
       public RectTransform[] images;
       public float TimeThred;
       private float timer = 0;
        private int nextIdx = 0;

       void OnEnable(){
           foreach(var img in images){
               img.localScale = new Vector3(1,1,1);
           }
            nextIdx = 0;
       }
	// Update is called once per frame
	void Update () {
          // timer is not cleared in OnEnable, so the first pulse after re-enabling can come early.
          timer = timer + Time.deltaTime;
	   if(timer >= TimeThred){
	       timer = 0;
		foreach(var img in images){
			img.localScale = new Vector3(1,1,1);
		}
		images[nextIdx].localScale = new Vector3(1.1f,1.1f,1.1f);
		// The index wraps at 3, so only images 0 to 2 take turns, and images needs at least three
		// entries.
		nextIdx = (nextIdx + 1)%3;
	   }
	}
}
