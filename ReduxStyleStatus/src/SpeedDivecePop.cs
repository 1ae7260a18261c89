using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Brand and model form; submit is allowed only when both fields contain non-blank text, and either
/// a successful reply or a 30 second timeout closes it; a failed reply leaves it open.
/// </summary>
public class SpeedDivecePop : MonoBehaviour {

	public GameObject wait;
	public InputField brandInput;
    public InputField modelInput;
    public Button submitButton;
    void OnEnable()
	{
		brandInput.text = string.Empty;
		modelInput.text = string.Empty;
		// Clears any timeout left over from an earlier send.
		timer = 0;
        brandInput.ActivateInputField();
	}

    float timer = 0;
    bool isActiveUp = true;
	// Update is called once per frame
	void Update () {
		// Timeout fallback when no reply arrives. The timer is not cleared when a successful reply comes.
		if (timer > 0)
		{
			timer -= Time.deltaTime;
			if (timer <= 0)
			{
				NextStep();
			}
		}

        if (brandInput.text.Trim() != string.Empty && modelInput.text.Trim() != string.Empty)
        {
            submitButton.enabled = true;
        }
        else
        {
            submitButton.enabled = false;
        }
        // Tab toggles focus between the two fields, starting on brand.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (isActiveUp)
            {
                isActiveUp = false;
                brandInput.DeactivateInputField();
                modelInput.ActivateInputField();
            }
            else
            {
                isActiveUp = true;
                brandInput.ActivateInputField();
                modelInput.DeactivateInputField();
            }
        }
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (submitButton.enabled)
            {
                SubmitButtonOnClick();
            }
        }
	}
	public void HideButtonOnClick() {
        GameController.manager.HideSpeedDevicePop();
    }
    public void SubmitButtonOnClick()
    {
        wait.gameObject.SetActive(true);
        StartCoroutine(SendDeviceMsg());
    }
	IEnumerator SendDeviceMsg()
	{
		string url = NetworkController.manager.HttpReqUrl + "/api/v1/device";
		// Starts the 30 second fallback before the request goes out.
		timer = 30;
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        LitJson.JsonWriter w = new LitJson.JsonWriter(sb);
        w.WriteObjectStart();
        w.WritePropertyName("type");
        w.Write("ordinaryTrainer");
        w.WritePropertyName("brand");
        w.Write(brandInput.text);
        w.WritePropertyName("model");
        w.Write(modelInput.text);
        w.WriteObjectEnd();
        var body = System.Text.Encoding.UTF8.GetBytes(sb.ToString());

		yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, body, (LitJson.JsonData data) => {
			//  更新成功
			NextStep();
		}, (long code) => {
			//  更新失败. 
			timer = 0;
			wait.gameObject.SetActive(false);
		}));
	}

	private void NextStep()
	{
		wait.gameObject.SetActive(false);
		GameController.manager.HideSpeedDevicePop();
		GameController.manager.ShowSuccessPop();
	}
}
