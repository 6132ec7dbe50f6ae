// Stand-in for the ButtonRepeat UI helper (repeats a held button's click): no pointer is ever held here, so it holds nothing and repeats nothing.
using UnityEngine;

public class ButtonRepeat : MonoBehaviour
{
}
