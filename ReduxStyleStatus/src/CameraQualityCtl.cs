/*
 * Sets the attached camera's post effects, far clip, HDR and rendering path from the current
 * quality level. Level 0 turns the three effect components off and uses forward rendering without
 * HDR. Levels 1 and 2 turn them on with deferred shading and HDR, and differ only in far clip
 * distance. Any other level leaves the camera unchanged.
 */
using UnityEngine;

public class CameraQualityCtl : MonoBehaviour {
    /// <summary>
    /// Indexed by quality level, so it needs at least three entries for levels 0 to 2.
    /// </summary>
    public float[] clipDistance;
    public MonoBehaviour bloomOpt;
    public MonoBehaviour tonemapping;
    public MonoBehaviour antialis;

	public void UpdateQuality () {
        Camera c = GetComponent<Camera>();
    


        switch(QualitySettings.GetQualityLevel()) 
        {
            case 0:
                if (bloomOpt != null) 
                {
                    bloomOpt.enabled = false;
                }
                if (tonemapping != null) 
                {
                    tonemapping.enabled = false;
                }

                if (antialis != null) 
                {
                    antialis.enabled = false;
                }

                c.farClipPlane = clipDistance[0];
                c.hdr = false;
                c.renderingPath = RenderingPath.Forward;

                break;
            case 1:
                if (bloomOpt != null) 
                {
                    bloomOpt.enabled = true;
                }
                if (tonemapping != null) tonemapping.enabled = true;
                if (antialis != null) antialis.enabled = true;
                c.farClipPlane = clipDistance[1];
                c.hdr = true;
                c.renderingPath = RenderingPath.DeferredShading;
                break;
            case 2:
                if (bloomOpt != null) 
                {
                    bloomOpt.enabled = true;
                }             
                if (tonemapping != null) tonemapping.enabled = true;
               if (antialis != null) antialis.enabled = true;
               c.farClipPlane = clipDistance[2];
               c.hdr = true;
               c.renderingPath = RenderingPath.DeferredShading;
                break;
        }
	}

    void Start () 
    {
        // UpdateQuality never touches the near clip plane, so the 0.1 set after it holds at every
        // level.
        UpdateQuality();
        Camera c = GetComponent<Camera>();
        c.nearClipPlane = 0.1f;
	}

    void Update() {
    }
}
