using UnityEngine;

public class SceneConfigObj : MonoBehaviour {

    public static SceneConfigObj instance;

    public CatmullRomSpline route;

    public DetailSlope chartInstance;

    public Transform stageConfigs;

    /// <summary>
    /// Keeps only the first instance; later copies destroy their whole GameObject.
    /// </summary>
    void Awake() {
        if (instance)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }

    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
