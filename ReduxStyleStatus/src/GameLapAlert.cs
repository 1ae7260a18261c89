/*
 * Shows a localized message holding the lap number. After three seconds it sets the animator's
 * exit flag, and it deactivates the object half a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class GameLapAlert : MonoBehaviour {

    public Text showText;

    Animator anim;

    public void ShowWithLap(int lap) {
        if (anim == null) anim = GetComponent<Animator>();
        gameObject.SetActive(true);

        showText.text = string.Format(I18N.manager.GetText("BLS_815"), lap.ToString());
        StartCoroutine(Hide());
    }

    IEnumerator Hide() {
        yield return new WaitForSeconds(3f);
        anim.SetBool("exit", true);
        yield return new WaitForSeconds(0.5f);
        gameObject.SetActive(false);
    }

}
