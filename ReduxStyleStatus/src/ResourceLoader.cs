/*
 * Holds inspector-set prefab and name arrays, plus static asset bundle references and a shared
 * loaded flag.
 */
using Models.Local;
using UnityEngine;
using DG.Tweening;

public class ResourceLoader : MonoBehaviour {

    public GameObject[] prefabs;
    public string[] reses;

    public static AssetBundle bundle;
    public static AssetBundle equip;
    public static bool assetsLoaded;
}
