/*
 * Only logs a fixed message when TestGotoNext is called.
 */
using UnityEngine;

public class testScript : MonoBehaviour
{
    public void TestGotoNext()
    {
        Debug.Log("Is load tut 2");
    }
}
