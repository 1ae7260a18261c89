/*
 * Shows network delay and frame rate in a panel that appears only while the pointer is over this
 * element. It also tints the element from green toward red as the delay grows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

public class GameStatusIndicator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Transform dispPanel;
    public Text delayT;
    public Text fpsT;

    public Image statusImg;

    public FPSCounter fpc;

    private Color green = new Color(0f, 1f, 0f);
    private Color red = new Color(1f, 0f, 0f);

    // Use this for initialization
    void Start()
    {
        statusImg = GetComponent<Image>();
        // Started by name, so it can be stopped with StopCoroutine("UpdateData").
        StartCoroutine("UpdateData");
        dispPanel.gameObject.SetActive(false);
    }

    // Delay(ms),FPS

    IEnumerator UpdateData()
    {
        while (true)
        {
            delayT.text = NetworkInfo.delayMs.ToString() + "ms";
            fpsT.text = fpc.m_CurrentFps.ToString();
            // Color.Lerp clamps t to 0..1, so 1500 ms gives an even green-red mix and 3000 ms or
            // more gives pure red.
            statusImg.color = Color.Lerp(green, red, NetworkInfo.delayMs / 3000f);
            // The values refresh every 5 seconds, not every frame.
            yield return new WaitForSeconds(5f);
        }
    }

    void Update()
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        dispPanel.gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        dispPanel.gameObject.SetActive(false);

    }
}
