/*
 * An empty component with only a blank parameterless constructor.
 */
using UnityEngine;

public class SmartLightSwitch : MonoBehaviour {
	
	public SmartLightSwitch()
	{
		
	}
}
