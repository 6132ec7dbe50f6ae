// Stand-in for the SSAO Pro camera effect: a component that holds its enabled state and draws nothing.
using UnityEngine;

public class SSAOPro : MonoBehaviour
{
}
