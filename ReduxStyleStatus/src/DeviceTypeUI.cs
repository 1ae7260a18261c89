/*
 * Lets the user pick a flywheel type. The choice is stored only in deviceMode, which starts as
 * Empty. The confirm button closes the panel through IndexReducer.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using ReduxStyleStatus;

public class DeviceTypeUI : MonoBehaviour {

	public Button liveFlyBtn;

	public Button deadFlyBtn;

	public Button deterButton;

	public DeviceFlywheelType deviceMode = DeviceFlywheelType.Empty;

	IndexReducer reducer;

	void OnEnable()
	{

	}

	void Start () {

		liveFlyBtn.onClick.AddListener(() => 
			{
				deviceMode = DeviceFlywheelType.LiveFly;

			});

		deadFlyBtn.onClick.AddListener(() => 
			{
				deviceMode = DeviceFlywheelType.DeadFly;
			});
		deterButton.onClick.AddListener(() => 
			{
				GameStatusManager.Inst().GetReducer<IndexReducer>().SetDeviceTypePanelStatus(false);
			});
	}

	void Update () {
		
	}
}
