/*
 * Switches among virtual cameras by priority: one camera at a time gets activePriority and the
 * rest get inactivePriority. Awake can gather child cameras keyed by instance ID. Start gives each
 * camera its key and this group, lowers all of them, then shows startingCamera if it is set.
 */
using System.Collections.Generic;
using AYellowpaper.SerializedCollections;
using PellaNix.Utilities;
using UnityEngine;

namespace PellaNix.Cameras {
    [DefaultExecutionOrder(-1)]
    public class VCamGroup : MonoBehaviour {
        [SerializeField]
        private SerializedDictionary<string, VCam> cameras = new SerializedDictionary<string, VCam>();

        [SerializeField]
        private int inactivePriority;
        [SerializeField]
        private int activePriority = 1;
        [SerializeField]
        private string startingCamera;
        [SerializeField]
        private bool autoSelectFirstCamera = true;

        public bool findCamerasInChildren = true;

        private VCam activeCamera;

        private void Awake() {
            if (findCamerasInChildren) {
                FindCameras();
            }
        }

        void Start() {
            foreach (KeyValuePair<string, VCam> cam in cameras) {
                cam.Value.Setup(cam.Key, this);
                cam.Value.Priority = inactivePriority;
            }

            if (!Utilities.Utilities.IsEmpty(startingCamera)) {
                ShowCamera(startingCamera);
            }
        }

        public void ShowCamera(string key) {
            if (cameras.TryGetValue(key, out VCam cam)) {
                // Showing the active camera again does nothing, and an unknown key leaves the
                // current camera live.
                if (cam != activeCamera) {
                    cam.Priority = activePriority;
                    if (activeCamera != null) {
                        activeCamera.Priority = inactivePriority;
                    }
                    activeCamera = cam;
                }
            }
        }

        public void FindCameras() {
            var vcams = GetComponentsInChildren<VCam>(true);

            for (int i = 0; i < vcams.Length; i++) {
                // Cameras already listed under any key are skipped; new ones are keyed by instance
                // ID.
                if (!cameras.ContainsValue(vcams[i])) {
                    string id = vcams[i].GetInstanceID().ToString();
                    cameras.Add(id, vcams[i]);

                    // Only the first component found, which may sit on this object itself, can
                    // become the default, and only if it was not already listed.
                    if (i == 0 && Utilities.Utilities.IsEmpty(startingCamera) && autoSelectFirstCamera) {
                        startingCamera = id;
                    }
                }
            }
        }

        /// <summary>
        /// ShowAll leaves activeCamera unchanged, so a later ShowCamera lowers only that one
        /// camera, and the others stay raised.
        /// </summary>
        public void ShowAll() {
            foreach (KeyValuePair<string, VCam> cam in cameras) {
                cam.Value.Priority = activePriority;
            }
        }

        public void HideAll() {
            foreach (KeyValuePair<string, VCam> cam in cameras) {
                cam.Value.Priority = inactivePriority;
            }
        }
    }
}
