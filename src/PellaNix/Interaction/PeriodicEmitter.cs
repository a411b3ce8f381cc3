/*
 * Emits on a timer. Every emitDelta seconds it fires the base emit event and casts rays along a
 * fixed direction or the transform's forward direction. It also runs the base input check each
 * frame.
 */
using UnityEngine;

namespace PellaNix.Interaction
{
    public class PeriodicEmitter : InteractionEmitter
    {
        [Header("Periodic Emitter")]
        [Header("Raycast Config")]
        public Mode mode = Mode.FixedDirection;
        public Vector3 fixedDirection;
        public float emitDelta = 0.5f;
        private float emitTime;

        public enum Mode
        {
            FixedDirection,
            TransformForward,
            LastInputDirection
        }

        public override void Emit()
        {
            base.Emit();
            switch (mode)
            {
                case Mode.FixedDirection:
                    // Debug rays last emitDelta seconds, so each stays drawn until the next emit.
                    Raycast(transform.position, fixedDirection, emitDelta);
                    break;
                case Mode.TransformForward:
                    Raycast(transform.position, transform.forward, emitDelta);
                    break;
            }
        }

        public override void Update()
        {
            // emitTime starts at 0, so the first emit happens on the first Update.
            emitTime -= Time.deltaTime;
            if (emitTime <= 0)
            {
                emitTime = emitDelta;
                Emit();
            }
            base.Update();
        }
    }
}
