using System;
using UnityEngine;

namespace SpacecraftAR
{
    [Serializable]
    public class AnimationSequenceStep
    {
        public string Title;
        public string Trigger;
    }

    /// <summary>
    /// Steps a vehicle's Animator through a list of triggers with AnimationSequenceControls,
    /// which it inserts into the AR view once the vehicle is placed.
    /// </summary>
    public class AnimationSequence : MonoBehaviour, IVehicleUIDelegate
    {
        [Serializable]
        private sealed class AnimationSequenceStepList : ReorderableList<AnimationSequenceStep> { }

        [SerializeField] private AnimationSequenceStepList steps = default;
        [SerializeField] private AnimationSequenceControls controlsPrefab = default;
        [SerializeField] private Animator animator = default;

        private AnimationSequenceControls controls;
        private int index;

        public void InsertControls(RectTransform root)
        {
            controls = Instantiate(controlsPrefab, root);
            controls.AnimationSequenceIncremented += Incremented;
            controls.AnimationSequenceDecremented += Decremented;
            index = 0;
            ShowStep();
        }

        private void OnDestroy()
        {
            if (controls == null)
                return;

            controls.AnimationSequenceIncremented -= Incremented;
            controls.AnimationSequenceDecremented -= Decremented;
            // The controls go with the vehicle, so a vehicle placed later does not find stale ones.
            Destroy(controls.gameObject);
        }

        private void Incremented()
        {
            if (index < steps.Count - 1)
                GoToStep(index + 1);
        }

        private void Decremented()
        {
            if (index > 0)
                GoToStep(index - 1);
        }

        private void GoToStep(int i)
        {
            index = i;
            animator.SetTrigger(steps[index].Trigger);
            ShowStep();
        }

        // Shows the current step's title and greys the arrow at either end of the list.
        private void ShowStep()
        {
            controls.SetAnimationTitle(steps.Count > 0 ? steps[index].Title : string.Empty);
            controls.TogglePrevArrow(index > 0);
            controls.ToggleNextArrow(index < steps.Count - 1);
        }
    }
}
