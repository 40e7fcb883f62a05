/*
 * When an Animator state exits, this notifies a NavigationAnimator on the same object that its
 * transition finished.
 */
using UnityEngine;

namespace SpacecraftAR {
    public class NavigationAnimationState : StateMachineBehaviour {
        public override void OnStateExit(Animator animator, AnimatorStateInfo info, int layer) {
            var navigationAnimator = animator.GetComponent<NavigationAnimator>();
            if (navigationAnimator) {
                navigationAnimator.OnTransitionComplete();
            }
        }
    }
}
