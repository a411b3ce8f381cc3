// Stand-in for Cinemachine: a virtual camera that only keeps its priority.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int m_Priority = 10;
    }
}
