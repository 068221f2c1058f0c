// Stand-in for the Kochava attribution SDK component: the game only keeps a reference to it.
using UnityEngine;

public class Kochava : MonoBehaviour
{
}
