/*
 * Moves a single camera parent between stored index, equipment and equipment-purchase poses, and
 * hands the player root to its PlayerCamera for orbiting. RestoreIndexTransform must record the
 * index pose first; until then ChangeCameraToIndex does nothing.
 */
using UnityEngine;

public class SceneUI : MonoBehaviour
{
    public GameObject indexCameraParent;
    public GameObject playerRootObj;

    private bool isInit;
    private Vector3 _indexCameraLastPosition;
    private Quaternion _indexCameraLastRotation;

    public GameObject equipCameraPosGo;
    public GameObject buyEquipCameraPosGo;
    // Use this for initialization
    private void Start()
    {
        this.indexCameraParent.GetComponent<PlayerCamera>().SetPlayerRootTransform(playerRootObj.transform);
    }

    public void ChangeCameraToIndex()
    {
        if (!this.isInit)
            return;

        this.indexCameraParent.transform.localPosition = this._indexCameraLastPosition;
        this.indexCameraParent.transform.localRotation = this._indexCameraLastRotation;
    }

    public void ChangeCameraToEquip()
    {
        this.indexCameraParent.transform.localPosition = this.equipCameraPosGo.transform.localPosition;
        this.indexCameraParent.transform.localRotation = this.equipCameraPosGo.transform.localRotation;
    }

    public void ChangeCameraToBuyEquip()
    {
        // Only the position is copied here, so the camera keeps whatever rotation it had before.
        this.indexCameraParent.transform.localPosition = this.buyEquipCameraPosGo.transform.localPosition;
    }

    public void RestoreIndexTransform()
    {
        if (this.indexCameraParent == null)
        {
            return;
        }

        // Marks the saved pose as valid; ChangeCameraToIndex reads this flag.
        this.isInit = true;
        this._indexCameraLastPosition = this.indexCameraParent.transform.localPosition;
        this._indexCameraLastRotation = this.indexCameraParent.transform.localRotation;
    }
}
