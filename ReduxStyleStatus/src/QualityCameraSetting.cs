/*
 * Keeps the quality level in line with the user's graphics setting, polled each frame, and turns
 * post-processing off below level 2.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class QualityCameraSetting : MonoBehaviour {

	//保存摄像机组件
	new Camera camera;

	//保存后处理组件
	public PostProcessVolume postVolume;

	// Use this for initialization
	void Start () {
		//获取摄像机组件
		camera = GetComponent<Camera>();
		SetPostStatus (QualitySettings.GetQualityLevel ());
	}

	void SetQualityLevel(int idx)
	{
		// Only acts on a change, so the level isn't reapplied every frame.
		if (idx != QualitySettings.GetQualityLevel ()) {
			QualitySettings.SetQualityLevel (idx);
			SetPostStatus (idx);
		}
	}

	// Update is called once per frame
	void Update () {

        if (GameController.manager.settingInfo != null)
        {
            SetQualityLevel(GameController.manager.settingInfo.graphQuality);
        }
    }

	void SetPostStatus(int idx)
	{
		
		// Levels 0 and 1 disable the volume.
		if (idx < 2) {
			postVolume.gameObject.SetActive(false);
		} else {
			postVolume.gameObject.SetActive(true);
		}
	}

}
