using UnityEngine;

/// <summary>
/// The sports ability (test) panel of the home screen; IndexUI shows or hides it.
/// </summary>
public class SportsAbilityUI : MonoBehaviour
{
}
