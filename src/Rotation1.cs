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
        // Turns 1.5, 3 and 2 degrees a second about x, y and z.
        transform.Rotate(1.5f * Time.deltaTime, 3 * Time.deltaTime, 2 * Time.deltaTime);
    }
}
