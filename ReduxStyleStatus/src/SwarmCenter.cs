using UnityEngine;

public class SwarmCenter : MonoBehaviour
{
    public float speed;
    // Use this for initialization
    void Start()
    {
        // A random starting yaw keeps instances from turning in step.
        transform.Rotate(new Vector3(0f, Random.Range(0f, 360f), 0f));
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(new Vector3(0f, speed * Time.deltaTime, 0f));
    }
}
