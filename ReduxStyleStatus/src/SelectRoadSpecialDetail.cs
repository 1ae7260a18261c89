/*
 * Subclass of SelectRoadDetailPanel that adds only empty Start and Update methods.
 */
using ReduxStyleStatus;
using UnityEngine;

public class SelectRoadSpecialDetail : SelectRoadDetailPanel
{
    void Start()
    {

    }

    void Update()
    {

    }
}
