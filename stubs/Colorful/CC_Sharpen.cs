// Stand-in for the Colorful package's sharpen camera effect: a component that holds its enabled state and draws nothing.
using UnityEngine;

public class CC_Sharpen : MonoBehaviour
{
}
