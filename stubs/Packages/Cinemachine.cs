// Stand-in for Unity's Cinemachine package (Unity.Cinemachine): the brain is only found and disabled by the code.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineBrain : MonoBehaviour { }
}
