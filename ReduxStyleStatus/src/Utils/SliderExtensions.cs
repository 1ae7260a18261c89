using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// The experience bar's animation, called on the level sliders.
/// </summary>
public static class SliderExtensions
{
    const float ExpAnimSeconds = 1f;

    /// <summary>
    /// Moves the slider up by amount over a second. Passing maxValue wraps round to minValue
    /// (one full bar per wrap), so a level-up is shown as filling the bar and starting again.
    /// The callback runs when the slider has got there.
    /// </summary>
    public static void AddExp(this Slider slider, float amount, Util.NoneParamFunction callback = null)
    {
        slider.StopAllCoroutines();
        slider.StartCoroutine(AnimateExp(slider, amount, callback));
    }

    static IEnumerator AnimateExp(Slider slider, float amount, Util.NoneParamFunction callback)
    {
        float range = slider.maxValue - slider.minValue;
        float start = slider.value;
        float elapsed = 0f;
        while (range > 0 && elapsed < ExpAnimSeconds)
        {
            elapsed += Time.deltaTime;
            slider.value = Wrap(start + amount * Mathf.Clamp01(elapsed / ExpAnimSeconds), slider.minValue, range);
            yield return null;
        }
        if (range > 0)
            slider.value = Wrap(start + amount, slider.minValue, range);
        if (callback != null)
            callback();
    }

    // keeps v in [min, min + range]; a value landing exactly on a later bar's end stays full
    static float Wrap(float v, float min, float range)
    {
        float w = v;
        while (w > min + range)
            w -= range;
        return w;
    }
}
