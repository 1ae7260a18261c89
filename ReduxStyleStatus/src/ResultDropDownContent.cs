/*
 * Swaps a dropdown image to its selected sprite on the first frame this object runs and back to
 * the normal sprite when it is disabled. isShow makes each swap happen once per enable and disable
 * cycle.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultDropDownContent : MonoBehaviour
{
    public Image dropDownImage;
    public Sprite normalSprite;
    public Sprite selectedSprite;
    bool isShow = false;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (!isShow) {
            this.dropDownImage.sprite = this.selectedSprite;
            isShow = true;
		}
	}

    void OnDisable()
    {
        if (isShow) {
            this.dropDownImage.sprite = this.normalSprite;
            isShow = false;
        }
    }
}
