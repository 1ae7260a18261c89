using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the sky cycle hour with two decimals each frame.
/// </summary>
public class SkyTimeTest : MonoBehaviour {

    private Text t;

    // Use this for initialization
    void Start () {
        t = GetComponent<Text>();
	}
	
	// Update is called once per frame
	void Update () {
        t.text = TOD_Sky.Instance.Cycle.Hour.ToString("0.00");
	}
}
