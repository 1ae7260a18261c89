/*
 * Each time the object is enabled, turns on every EasyDecal on it or its children, then a
 * coroutine turns them all off again after one second of scaled game time.
 */
using System.Collections;
using System.Collections.Generic;
using ch.sycoforge.Decal;
using UnityEngine;

public class SceneUtil_SH : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    private void OnEnable()
    {
        var decals = gameObject.GetComponentsInChildren<EasyDecal>();

        Show(decals);
        // If the GameObject is deactivated before the second passes, Unity stops the coroutine and
        // the decals stay enabled.
        StartCoroutine(HideDelay(decals));
    }

    private static IEnumerator HideDelay(IEnumerable<EasyDecal> easyDecals)
    {
        yield return new WaitForSeconds(1f);
        Hide(easyDecals);
    }

    static void Show(IEnumerable<EasyDecal> easyDecals)
    {
        foreach (var item in easyDecals)
        {
            item.enabled = true;
        }
    }

    static void Hide(IEnumerable<EasyDecal> easyDecals)
    {
        foreach (var item in easyDecals)
        {
            item.enabled = false;
        }
    }
}
