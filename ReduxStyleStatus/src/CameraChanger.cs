/*
 * Plays a camera sequence separated by fades. The shade canvas fades in, the active camera in
 * cameraArr is switched off and the next one switched on, then the shade fades out, and this
 * repeats until the array runs out. StartChangeCamera hides the main UI and shows the shade, and
 * Update then drives the fades each frame. After the last camera the player camera is restored,
 * and on the final fade-out the UI returns and the player info is shown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CameraChanger : MonoBehaviour {

    public Camera[] cameraArr;
    bool startShow;

    bool _isFirst = true;

    float alphaChangeRate = 0.01f;
    public bool alphaUp = true;

    

    CanvasGroup shadeCanvas;

    int current;

    // Use this for initialization
    void Start()
    {
        StartChangeCamera();
        
    }
    

    public void StartChangeCamera() 
    {
        Utils.Util.SetCanvasGroupState(false, UIGroup.instance.uiCrtl.GetComponent<CanvasGroup>());
        
        
        shadeCanvas = UIGroup.instance.shadeCanvas;
        shadeCanvas.gameObject.SetActive(true);
        startShow = true;
    }
	
	// Update is called once per frame
	void Update () 
    {
        if(!startShow || shadeCanvas == null) {
            return;
        }

        if(_isFirst) 
        {
            // Runs only on the first active frame, so the player's camera does not render during
            // the sequence.
            BikeManager.manager.__cameraSwitcher.currentCamera.gameObject.SetActive(false);
            _isFirst = false;
        }

        // One full fade takes about 1.66 seconds at any frame rate; at 60 fps each frame changes
        // alpha by about 0.01.
        alphaChangeRate = Time.deltaTime / 1.66f;
        
        if (alphaUp && shadeCanvas.alpha != 1f)
        {

            shadeCanvas.alpha += alphaChangeRate;

            if (shadeCanvas.alpha >= 1f)
            {

                shadeCanvas.alpha = 1f;
                alphaUp = false;

                // Trace with two cameras: the first fade-in turns camera 0 off and camera 1 on.
                // The next fade-in turns camera 1 off and current becomes 2, equal to the length,
                // so the player camera is restored.
                cameraArr[current].gameObject.SetActive(false);
                ++current;
                if (current < cameraArr.Length)
                {
                    cameraArr[current].gameObject.SetActive(true);
                }
                else if(current == cameraArr.Length)
                {
                    BikeManager.manager.__cameraSwitcher.currentCamera.gameObject.SetActive(true);
                    BikeManager.manager.SwitchPlayerView(BikeManager.manager.GetFocusPlayer());
                }
            }
        }
        else if (!alphaUp && shadeCanvas.alpha != 0f)
        {

            shadeCanvas.alpha -= alphaChangeRate;
            if(shadeCanvas.alpha <= 0f)
            {
                shadeCanvas.alpha = 0f;
                alphaUp = true;

                // This return, like the case where neither branch matches, leaves alphaUp true, so
                // the next frame starts another fade-in. Only current equal to the length ends the
                // show.
                if (current + 1 == cameraArr.Length)
                {
                    return;
                }

                else if(current == cameraArr.Length)
                {
                    
                    startShow = false;

                    Utils.Util.SetCanvasGroupState(true, UIGroup.instance.uiCrtl.GetComponent<CanvasGroup>());
                    Utils.Util.SetCanvasGroupState(false, shadeCanvas);

                    

                    UIGroup.instance.uiCrtl.circleCanvas.ShowPlayerInfo();
                }
            }
        }
	}
}
