/*
 * Drives an update progress bar: PerformStep raises a target fill from the step count, and Update
 * creeps the image toward it while showing the percent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarCustom : MonoBehaviour {

	//进度条内部
	public Image inner;

    // Slider的最小值
    float min;
    // Slider的最大值
    float max;
    // 当前的值
    float current;
    //当前填充比
    float curFillAmount;
	//每秒走更新的内部进度条
    bool isEnableUpdate;

	public Text statusText;



    void Update () {
		if (isEnableUpdate == false)
			return;

		if (inner.fillAmount >= curFillAmount) {
			inner.fillAmount = curFillAmount;
		} else {
			// Grows by 0.001 per second, clamped to the target on the next frame after it passes
			// it.
			inner.fillAmount = inner.fillAmount + 0.001f * Time.deltaTime;
		}

		statusText.text = I18N.manager.GetText("Updating") + " " + (inner.fillAmount * 100).ToString ("0.0") + "%";
    }
    public void Reset(float min, float max)
    {
        this.min = min;
        this.max = max;

        //初始化为最小值
        this.current = min;
        this.curFillAmount = 0;
        inner.fillAmount = 0;
    }
    public void PerformStep()
    {
		isEnableUpdate = true;
        this.current+=1f;
        if (current >= max)
        {
            this.curFillAmount = 1;
            inner.fillAmount = 1;
            return;
        }

        //每次+1
        inner.fillAmount = curFillAmount;
        //通过Clamp获取：当前的步长比
        this.curFillAmount = Mathf.Clamp01((current - min) / (max - min));
    }

	//获取当前的进度
	public float GetPrecent()
	{
		return inner.fillAmount;
	}

	//重置当前进度
	public void SetDirectly(float pre)
	{
		// Stops Update from moving the fill, so the given value stays until the next PerformStep.
		isEnableUpdate = false;
		inner.fillAmount = Mathf.Clamp01 (pre);
	}
}
