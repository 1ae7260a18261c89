/*
 * Pop-up list of workouts: Open stores the given list and activates the dialog, the exit button
 * deactivates it, and OnDisable destroys every child under content, so each opening starts from an
 * empty list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TrainingChooseDialog : MonoBehaviour
{
    public Transform content;
    public Button btnTemplate;
    public Button exitBtn;
    List<PreWorkout> targetWorkoutLists;

    public void Open(List<PreWorkout> wls)
    {
        targetWorkoutLists = wls;
        this.gameObject.SetActive(true);
    }
    void OnEnable()
    {

    }

    void OnDisable()
    {
        // Children are gathered into a list first and destroyed afterwards, instead of being
        // destroyed while the transform is being enumerated.
        List<GameObject> lst = new List<GameObject>();
        foreach (Transform child in content)
        {
            lst.Add(child.gameObject);
        }

        foreach (GameObject t in lst)
        {
            Destroy(t);
        }
    }
    // Use this for initialization
    void Start()
    {
        exitBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
    }

    // Update is called once per frame
    void Update()
    {

    }
}
