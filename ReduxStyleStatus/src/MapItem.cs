/*
 * Exposes a serialized MapRoom reference on this scene object.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapItem : MonoBehaviour
{
	public MapRoom mapRoom;

}
