/*
 * Gene creates a new root object and, for each direct child of this object, places one prefab
 * instance under it with that child's world position, rotation and local scale.
 */
using UnityEngine;

public class DummyDayNightGene:MonoBehaviour
{
    public Transform prefab;
	public void Gene()
	{
        GameObject go = new GameObject("Your cool new objs");
        go.AddComponent<Transform>();
		for (int i=0;i<this.transform.childCount;i++)
		{
            Transform child = this.transform.GetChild(i);

            Transform instance=GameObject.Instantiate(prefab);
            instance.SetParent(go.transform);
            instance.position = child.position;
            instance.rotation = child.rotation;
            instance.localScale = child.localScale;
		}
	}
}
