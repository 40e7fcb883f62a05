/*
 * Plays an Animator trigger when navigating between views and reports itself locked until the
 * animation signals its end. Transition picks the first configured transition whose previous and
 * next views match, fires its trigger, and starts a coroutine that waits for OnTransitionComplete
 * to clear the flag before invoking the completion callback. Disabling the component stops that
 * wait, so the callback is skipped.
 */
using System.Collections;

using UnityEngine;

namespace SpacecraftAR
{
    public class NavigationAnimator : MonoBehaviour, NavigationLock
    {
        [System.Serializable]
        private sealed class NavigationTransitionList : ReorderableList<NavigationTransition> { }

        [Tooltip("A list of transitions to use when this view is about to be pushed or exposed.")]
        [SerializeField] private NavigationTransitionList transitions = default;

        private Animator animator;
        private bool transitioning;

        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            // Resets the flag because OnDisable may have stopped a pending wait, which would
            // otherwise leave Locked stuck at true.
            transitioning = false;
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        //--------------------------/     NavigationLock     /--------------------------

        public bool Locked                                      { get { return transitioning; } }
        public bool Transition(NavigationArguments args, System.Action completeAction = null)
        {
            transitioning = false;

            var prevView = args.PrevNavigationView;
            var nextView = args.NextNavigationView;

            for (int i = 0; i < transitions.Items.Length; i++)
            {
                var transition = transitions.Items[i];

                // A null view in a transition matches any view, so list order matters: the first
                // matching entry wins.
                bool prevViewMatches = transition.PrevView == null || transition.PrevView == prevView;
                bool nextViewMatches = transition.NextView == null || transition.NextView == nextView;

                if(prevViewMatches)
                {
                    if(nextViewMatches)
                    {
                        transitioning = true;
                        animator.SetTrigger(transition.Trigger);
                        Debug.LogFormat("Tranisitioning from {0} to {1} with trigger {2}", prevView, nextView, transition.Trigger);
                        break;
                    }
                }
            }

            if(transitioning)
            {
                StartCoroutine(TransitionCoroutine(completeAction));
            }

            // Returns false when no entry matched; then no trigger fires and completeAction is
            // never called.
            return transitioning;
        }

        private IEnumerator TransitionCoroutine(System.Action completeAction)
        {
            while(transitioning)
            {
                yield return null;
            }

            yield return new WaitForEndOfFrame();

            if (completeAction != null)
            {
                completeAction();
            }
        }

        /// <summary>
        /// Clears the flag that TransitionCoroutine polls each frame, releasing the lock and
        /// letting the callback run.
        /// </summary>
        public void OnTransitionComplete()
        {
            transitioning = false;
        }
    }
}
