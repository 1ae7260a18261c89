using UnityEngine;
using UnityEngine.UI;

public class UIGroup : MonoBehaviour {

	public static UIGroup instance;

	public UISceneGameCtrl uiCrtl;
	public GearCameraMove gearCamera;
	public RectTransform nameTags;
	public RacingRankUI rankUI;
	public CanvasGroup shadeCanvas;

	/// <summary>
	/// Singleton: the first instance wins, and any later copy destroys its whole GameObject.
	/// </summary>
	void Awake()
	{
		if (instance == null) {
			instance = this;
		}  else if (instance != this) {
			Destroy (gameObject);
			return;
		}
	}
	
	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}
}
