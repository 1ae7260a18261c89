/*
 * Level chart dialog that maps the user's ability string to an index from 0 to 4 and paints each
 * level image as passed, current or upcoming.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class RiderLevelAlert : MonoBehaviour {


    public Image[] levelImgs;

    public Sprite[] levelSprite;

    public Button backBtn;

	// Use this for initialization
	void Start () {
        backBtn.onClick.AddListener(() => {
            this.gameObject.SetActiveFast(false);
        });
    }
	

    public void showLevelAlert(){

        this.gameObject.gameObject.SetActive(true);
        for (int i = 0; i < levelImgs.Length;i++){
            // Images before the index get levelSprite[0], the image at it gets levelSprite[1], and
            // the rest get levelSprite[2]; for example, "pro2" gives 2, so images 0 and 1 show as
            // passed and image 2 as current.
            if (i < getLevelIndex()){
                levelImgs[i].sprite = levelSprite[0];
            }else if (getLevelIndex() == i){
                levelImgs[i].sprite = levelSprite[1];
            }else {
                levelImgs[i].sprite = levelSprite[2];
            }
        }
    }


    private int getLevelIndex()
    {
        switch (GameController.manager.userInfo.ability)
        {
            case "junior":
                return 0;
            case "normal":
                return 1;
            case "pro2":
                return 2;
            case "pro1":
                return 3;
            case "pro":
                return 4;
            // An unknown ability string falls back to the first level.
            default:
                return 0;
        }
    }

}
