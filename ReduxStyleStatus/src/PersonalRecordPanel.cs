/*
 * Exposes one Transform field and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class PersonalRecordPanel : MonoBehaviour {
    public Transform personalRecordContent;


}
