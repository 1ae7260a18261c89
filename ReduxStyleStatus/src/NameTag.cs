/*
 * Keeps a name and avatar label floating above its bike. Each frame it sits height units along the
 * local bike's up axis and copies the main camera's rotation so that it faces the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameTag : MonoBehaviour
{
    public Text nameText;
    public Image avatarImg;
    public float height = 2f;
    public MBike selfBike;

    public void SetNickName(string nickname)
    {
        this.nameText.text = nickname;
    }

    public void SetAvatar(){
        try{
            // Resources.Load returns null for a missing sprite. The catch covers failures such as
            // selfBike or userInfo being null, and clears the sprite.
            var sp = Resources.Load<Sprite>("Res/Avatar/"+selfBike.userInfo.avatar);
            this.avatarImg.sprite = sp;
        } catch{
            this.avatarImg.sprite = null;
        }
    }

    public void SetShowStatus(bool s){
        // SetActive is only called when the requested state differs from the current one.
        if(s != this.gameObject.activeInHierarchy){
            this.gameObject.SetActive(s);
        }
    }

    public void SetWindBreakRatio(float ratio){
    }

    public void SetNameColor(MBike theBike){
    }

    void Update(){
        if(selfBike == null){
            return;
        }

        UpdateData();
        this.transform.position = selfBike.bikeController.localBike.transform.position  +  height*selfBike.bikeController.localBike.up;
        if(Camera.main != null){
            this.transform.rotation = Camera.main.transform.rotation;
        }
    }

    void UpdateData(){
    }
}
