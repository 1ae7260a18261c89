/*
 * Shows cancelCodeObj once the component has stayed enabled for 15 × 60 = 900 seconds of scaled
 * time. Each enable hides the object and restarts the timer. Disabling hides it and stops the
 * pending wait, so time never accumulates across enables.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Workout
{
    public class BuyWorkout : MonoBehaviour
    {
        public GameObject cancelCodeObj;
        private Coroutine cancelCodeRoutine;
        private void OnEnable()
        {
            cancelCodeObj.SetActive(false);
            cancelCodeRoutine = StartCoroutine(CancelCode());
        }

        private void OnDisable()
        {
            cancelCodeObj.SetActive(false);
            if (cancelCodeRoutine != null)
                StopCoroutine(cancelCodeRoutine);
            cancelCodeRoutine = null;
        }

        private IEnumerator CancelCode()
        {
            yield return new WaitForSeconds(15f * 60);

            cancelCodeObj.SetActive(true);
        }
    }
}
