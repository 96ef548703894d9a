/*
 * A MonoBehaviour whose Start and Update bodies hold no statements.
 */
using UnityEngine;

public class Pes : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
