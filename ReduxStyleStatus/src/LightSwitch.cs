/*
 * Switches three groups of lights and day/night objects by the hour of the TOD_Sky cycle. Each
 * group has its own flag, so its arrays are touched only when its state changes, not every frame.
 * The flags start true, so the first daytime Update turns night items off and day items on.
 */
using UnityEngine;

public class LightSwitch : MonoBehaviour {

	public Light[] lights_18_6;
	public Light[] lights_18_5;
    public GameObject[] day_obj_18_6;
    public GameObject[] night_obj_18_6;
    public GameObject[] day_obj_1630_2;
    public GameObject[] night_obj_1630_2;
    bool lights_18_6_on = true;
    bool lights_18_5_on = true;
    bool lights_1630_2_on = true;

	// Use this for initialization
	void Start () {
        float h = TOD_Sky.Instance.Cycle.Hour;
        if( h > 6.0 && h < 18.0f)
        {
        }
	}
	
	// Update is called once per frame
	void Update () {
        float h = TOD_Sky.Instance.Cycle.Hour;
        // Group 18_6 turns on after 18:00 and off strictly between 6:00 and 18:00. An hour of
        // exactly 18.0, or 6.0 and below, matches neither test, so the group keeps whatever state
        // it had.
        if (h > 18.0f && !lights_18_6_on)
        {
            foreach (Light light in lights_18_6)
            {
                light.enabled = true;
            }
            foreach (GameObject obj in night_obj_18_6)
            {
                obj.SetActive(true);
            }
            foreach (GameObject obj in day_obj_18_6)
            {
                obj.SetActive(false);
            }
            lights_18_6_on = true;
        }
        else if (h > 6.0 && h < 18.0f && lights_18_6_on)
        {
            foreach (Light light in lights_18_6)
            {
                light.enabled = false;
            }
            foreach (GameObject obj in night_obj_18_6)
            {
                obj.SetActive(false);
            }
            foreach (GameObject obj in day_obj_18_6)
            {
                obj.SetActive(true);
            }
            lights_18_6_on = false;
        }


        // This group has only lights and turns off an hour earlier, once the hour passes 5:00.
        if (h > 18.0f && !lights_18_5_on)
        {
            foreach (Light light in lights_18_5)
            {
                light.enabled = true;
            }
            lights_18_5_on = true;
        }
        else if (h > 5.0 && h < 18.0f && lights_18_5_on)
        {
            foreach (Light light in lights_18_5)
            {
                light.enabled = false;
            }
            lights_18_5_on = false;
        }


        // This group has no lights. Its night objects come on after 16.5 hours (16:30) and go off
        // once the hour passes 2:00.
        if (h > 16.5f && !lights_1630_2_on)
        {
            foreach (GameObject obj in night_obj_1630_2)
            {
                obj.SetActive(true);
            }
            foreach (GameObject obj in day_obj_1630_2)
            {
                obj.SetActive(false);
            }
            lights_1630_2_on = true;
        }
        else if (h > 2.0f && h < 16.5f && lights_1630_2_on)
        {
            foreach (GameObject obj in night_obj_1630_2)
            {
                obj.SetActive(false);
            }
            foreach (GameObject obj in day_obj_1630_2)
            {
                obj.SetActive(true);
            }
            lights_1630_2_on = false;
        }



	}
}
