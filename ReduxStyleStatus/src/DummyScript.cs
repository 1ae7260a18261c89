/*
 * A MonoBehaviour with no behaviour, only an empty constructor.
 */
using UnityEngine;

public class DummyScript : MonoBehaviour
{
    public DummyScript()
    {
    }
}
