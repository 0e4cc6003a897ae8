using UnityEngine;

/// <summary>
/// Both methods are empty, so attaching this component changes nothing.
/// </summary>
public class PatColo1 : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
       
    }
}
