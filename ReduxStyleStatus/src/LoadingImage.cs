/*
 * Spins the image in steps, turning it delta degrees about z every deltaTime seconds. With the
 * defaults, a full turn takes ten steps, or two seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingImage : MonoBehaviour {
    private RectTransform rect;
    public float delta = -36;
    public float deltaTime = 0.2f;
    private float time;
    // Use this for initialization
    void Start () {
        rect = this.GetComponent<RectTransform>();
        time = deltaTime;
    }
	
	// Update is called once per frame
	void Update () {
        time -= Time.deltaTime;
        if(time < 0)
        {
            time = deltaTime;
            rect.localRotation = Quaternion.Euler(0, 0, rect.localRotation.eulerAngles.z + delta);
        }
	}
}
