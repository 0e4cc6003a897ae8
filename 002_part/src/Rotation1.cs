using UnityEngine;

public class Rotation1 : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Only x scales with deltaTime; y and z turn fixed degrees each frame.
        transform.Rotate(1.5f * Time.deltaTime, 3, 2);
    }
}
