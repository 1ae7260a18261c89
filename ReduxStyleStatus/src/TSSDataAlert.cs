/*
 * Dialog whose confirm button asks GameController to switch the TSS description status off.
 */
using UnityEngine;
using UnityEngine.UI;
public class TSSDataAlert : MonoBehaviour
{

    public Button confirmBtn;

    // Use this for initialization
    void Start()
    {
        confirmBtn.onClick.AddListener(() =>
        {
            GameController.manager.ChangeTssDescriptionStatus(false);
        });

    }

}
