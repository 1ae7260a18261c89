using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using ReduxStyleStatus;
using UnityEngine.Sprites;
using System;
using DG.Tweening;

// Attach this to a UI Text to make a frames/second indicator.
//
// It calculates frames/second over each half-second period.
// An FPS counter can be very useful in quickly evaluating the performance of
// your game.
[RequireComponent(typeof(UnityEngine.UI.Text))]
public class FPSCounter : MonoBehaviour
{
    /// <summary>
    /// A period of 0.5 s means the frame count is doubled: 30 frames in a period reads as 60 FPS.
    /// </summary>
    const float fpsMeasurePeriod = 0.5f;
    private int m_FpsAccumulator = 0;
    private float m_FpsNextPeriod = 0;
    [System.NonSerialized]
    public int m_CurrentFps;
    const string display = "{0} FPS";
    private Text m_Text;
    private bool isShow = false;

    void Start()
    {
        m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
        m_Text = GetComponent<Text>();
    }

    void Update()
    {
        m_FpsAccumulator++;
        if (Time.realtimeSinceStartup > m_FpsNextPeriod)
        {
            m_CurrentFps = (int)(m_FpsAccumulator / fpsMeasurePeriod);
            m_FpsAccumulator = 0;
            // The next period is advanced from the previous one rather than from the current time,
            // so the periods do not drift.
            m_FpsNextPeriod += fpsMeasurePeriod;


            // isShow is never set to true in this class, so the text stays empty unless it is
            // changed elsewhere.
            if (!isShow)
            {
                m_Text.text = string.Empty;

            }
            else 
            {
                m_Text.text = string.Format(display, m_CurrentFps);

                string str = string.Empty;
                TOD_Sky sky = TOD_Sky.Instance;
                if (sky != null)
                {
                    m_Text.text += "\n" + sky.Cycle.Hour.ToString("0.0");
                }
            }
        }
    }
}
