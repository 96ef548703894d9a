// Stand-in for the asset-store package Exoa Cameras (its demos): the component that marks an object the
// camera can focus on and select.
using UnityEngine;

namespace Exoa.Cameras.Demos
{
    public class FocusOnClick : MonoBehaviour
    {
    }
}
