// Stand-in for the asset-store package Transitions Plus: once enabled it plays its transition for duration
// seconds (unscaled time) and then raises onTransitionEnd, which a scene wires.
using UnityEngine;
using UnityEngine.Events;

namespace TransitionsPlus
{
    public class TransitionAnimator : MonoBehaviour
    {
        [Header("Transition")]
        public float duration = 1f;
        public UnityEvent onTransitionEnd = new UnityEvent();

        private float elapsed;

        private void OnEnable()
        {
            elapsed = 0f;
        }

        private void Update()
        {
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= duration)
            {
                enabled = false;
                onTransitionEnd.Invoke();
            }
        }
    }
}
