using UnityEngine;

public class DeviceSelecetUI : MonoBehaviour
{
    public GameObject haedwareOptionCatUI;

	// Use this for initialization
	void Start ()
    {
        // Shows the category panel as soon as this screen starts.
        haedwareOptionCatUI.gameObject.SetActive(true);
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
