using UnityEngine;

public class testingScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Logs every physics step, which is 50 lines per second at Unity's default 0.02 s step.
    /// </summary>
    private void FixedUpdate()
    {
        print("abababababalaba");
    }
}
