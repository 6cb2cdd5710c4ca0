using UnityEngine;

/// <summary>
/// Holds no state or behaviour; both lifecycle methods are empty.
/// </summary>
public class GameController : MonoBehaviour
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
