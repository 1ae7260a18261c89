/*
 * Keys 1 to 5, pressed or simulated through simInput, go through the input manager to SwitchCamera
 * as modes 0 to 4. Modes 3 and 4 switch the inertia camera off with ActiveCam(-1) and enable
 * cameras[0] or cameras[1], while modes 0 to 2 go to the inertia camera. Start registers these
 * handlers and invokes key 1, so play begins in mode 0. Every Update passes the current mode to
 * smoothMovingCamera.
 */
using UnityEngine;
using System.Collections.Generic;
using Utils;

public class CameraSwitch : MonoBehaviour {
    public InertiaCameraSwitcher inertiaCam;
    public GameObject[] cameras;
    public SmoothMovingCamera smoothMovingCamera;
	
	public int curCamera;

	// the camera of the current mode: cameras[0] and [1] for modes 3 and 4, else the inertia camera
	public GameObject currentCamera
	{
		get { return curCamera == 3 ? cameras[0] : curCamera == 4 ? cameras[1] : inertiaCam.gameObject; }
	}

	// a camera key (1 to 5) pressed by an on-screen button, acted on in the next Update
	public int simInput;



	/// <summary>
	/// Maps mode index to key. simInput subtracts one before the lookup, and a simInput above 5
	/// throws KeyNotFoundException.
	/// </summary>
	readonly Dictionary<int,KeyCode> convertDict = new Dictionary<int, KeyCode>();

    private void Start()
    {
		InitConvertDict();
		GameController.manager.inputMan.RegisterInput(KeyCode.Alpha1, delegate {
			SwitchCamera(0);
		});
		GameController.manager.inputMan.RegisterInput(KeyCode.Alpha2, delegate {
			SwitchCamera(1);
		});
		GameController.manager.inputMan.RegisterInput(KeyCode.Alpha3, delegate {
			SwitchCamera(2);
		});
		GameController.manager.inputMan.RegisterInput(KeyCode.Alpha4, delegate {
			SwitchCamera(3);
		});
		GameController.manager.inputMan.RegisterInput(KeyCode.Alpha5, delegate {
			SwitchCamera(4);
		});

		GameController.manager.inputMan.InvokeInput(KeyCode.Alpha1);
	}


	private void InitConvertDict(){
		convertDict[0] = KeyCode.Alpha1;
		convertDict[1] = KeyCode.Alpha2;
		convertDict[2] = KeyCode.Alpha3;
		convertDict[3] = KeyCode.Alpha4;
		convertDict[4] = KeyCode.Alpha5;
	}

    private void SwitchCamera(int id)
    {
        curCamera = id;
        // Every listed camera is switched off first, so at most one of cameras[0] and cameras[1]
        // stays active. cameras needs at least two entries for modes 3 and 4.
        foreach (var c in cameras)
            c.SetActive(false);

        if (id == 3)
        {
            inertiaCam.ActiveCam(-1);
            cameras[0].SetActive(true);
        }
        else if (id == 4)
        {
            inertiaCam.ActiveCam(-1);
            cameras[1].SetActive(true);
        }
        else
        {
            inertiaCam.ActiveCam(id);
        }
    }

    void Update()
    {
        // simInput is handled before the disableInput check, so on-screen buttons still work while
        // keyboard input is blocked. Clearing it makes each press fire only once.
        if (simInput > 0)
        {
            GameController.manager.inputMan.InvokeInput(convertDict[simInput - 1]);
            simInput = 0;
        }
        if (GameController.manager.disableInput)
            return;
		if (Input.GetKeyDown("1")) {
			GameController.manager.inputMan.InvokeInput(KeyCode.Alpha1);
		}
		else if (Input.GetKeyDown("2")) {
			GameController.manager.inputMan.InvokeInput(KeyCode.Alpha2);
		}
		else if (Input.GetKeyDown("3")) {
			GameController.manager.inputMan.InvokeInput(KeyCode.Alpha3);
		}
		else if (Input.GetKeyDown("4")) {
			GameController.manager.inputMan.InvokeInput(KeyCode.Alpha4);
		}
		else if (Input.GetKeyDown("5")) {
			GameController.manager.inputMan.InvokeInput(KeyCode.Alpha5);
		}

		smoothMovingCamera.SetCameraType(curCamera);
    }

	public void UpdateCamera()
	{
		
		// For example, mode 4 becomes (4+1)%5 = 0, which invokes Alpha1 through the input manager,
		// the same way a key press does.
		curCamera = (curCamera + 1) % 5;
		GameController.manager.inputMan.InvokeInput(convertDict[curCamera]);
	}

}
