/*
 * When a collider with the given tag enters this trigger, the camera group switches to this
 * camera, once the group has run Setup on it.
 */
using UnityEngine;

namespace PellaNix.Cameras {
    public class TriggerCam : VCam {
        [SerializeField]
        private string detectTag;

        private Collider collider;

        void Awake() {
            collider = GetComponent<Collider>();
        }

        private void OnTriggerEnter(Collider other) {
            if (other.CompareTag(detectTag) && HasCameraGroup) {
                parentGroup.ShowCamera(id);
            }
        }
    }
}
