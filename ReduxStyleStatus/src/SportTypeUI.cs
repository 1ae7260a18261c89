using UnityEngine;

/// <summary>
/// The sport type panel of the home screen; IndexUI shows or hides it.
/// </summary>
public class SportTypeUI : MonoBehaviour
{
}
