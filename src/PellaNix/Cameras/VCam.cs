/*
 * Wraps a Cinemachine virtual camera whose priority decides which camera is live. It also records
 * the id and group assigned by VCamGroup.Setup; HasCameraGroup is false until then.
 */
using Cinemachine;
using UnityEngine;

namespace PellaNix.Cameras {
    public class VCam : MonoBehaviour {
        [SerializeField]
        private CinemachineVirtualCamera camera;

        public VCamGroup parentGroup { get; private set; }
        public string id { get; private set; }

        public bool HasCameraGroup => !string.IsNullOrEmpty(id) && parentGroup != null;

        public int Priority {
            get => camera.m_Priority;
            set => camera.m_Priority = value;
        }

        public void Setup(string _id, VCamGroup _parentGroup) {
            id = _id;
            parentGroup = _parentGroup;
        }
    }
}
