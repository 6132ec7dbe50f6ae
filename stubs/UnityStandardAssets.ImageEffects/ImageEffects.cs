// Stand-in for Unity Standard Assets' image effects (Antialiasing, ScreenSpaceAmbientObscurance): components that hold their enabled state and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Antialiasing : MonoBehaviour
    {
    }

    public class ScreenSpaceAmbientObscurance : MonoBehaviour
    {
    }
}
