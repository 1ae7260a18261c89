/*
 * Holds a prefab, a count and three rotation values, and has no behavior.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TerrainRand : MonoBehaviour {

	public GameObject prefab;
	public float randomRotationX;
	public float randomRotationY;
	public float randomRotationZ;
	public int  count = 1000;
}
