/*
 * A component with four EquipResource references and no logic of its own.
 */
using UnityEngine;

public class BikePlaceHolder : MonoBehaviour {
	public EquipResource bike;
	public EquipResource helmet;
	public EquipResource cloth;
	public EquipResource glasses;
}
