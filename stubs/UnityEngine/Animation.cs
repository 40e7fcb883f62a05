// Stand-in for Unity's Animator and StateMachineBehaviour: each trigger plays one state of fixed length,
// firing OnStateEnter on the animator's behaviours at once and OnStateExit when it ends (or the next trigger comes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public struct AnimatorStateInfo
    {
    }

    public class Animator : Behaviour
    {
        // Host-set: the state machine's behaviours (shared by all states) and the length of every state in seconds.
        public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
        public float stateLength = 0.5f;

        // Host-read: the trigger of the playing state (null when none) and every trigger set; a clone starts afresh.
        [field: NonSerialized] public string CurrentState { get; private set; }
        [field: NonSerialized] public List<string> Triggers { get; } = new List<string>();

        [NonSerialized] private float elapsed;


        public void SetTrigger(string name)
        {
            Triggers.Add(name);
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Animator is not playing an AnimatorController");
                return;
            }
            ExitState();
            CurrentState = name;
            elapsed = 0f;
            var info = new AnimatorStateInfo();
            foreach (var b in behaviours)
            {
                if (b != null) b.OnStateEnter(this, info, 0);
            }
        }

        private void ExitState()
        {
            if (CurrentState == null)
            {
                return;
            }
            var info = new AnimatorStateInfo();
            CurrentState = null;
            foreach (var b in behaviours)
            {
                if (b != null) b.OnStateExit(this, info, 0);
            }
        }

        internal override void EngineTick()
        {
            if (CurrentState != null && (elapsed += Time.deltaTime) >= stateLength - 1e-4f)
            {
                ExitState();
            }
        }

        // Deactivating resets the animator without exit callbacks, as in Unity.
        internal override void OnEngineDisable()
        {
            CurrentState = null;
        }
    }
}
