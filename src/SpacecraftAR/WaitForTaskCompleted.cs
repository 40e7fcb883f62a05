using System.Threading.Tasks;
using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// Allows waiting for a <see cref="Task"/> to complete inside
    /// a coroutine.
    /// </summary>
    public class WaitForTaskCompleted : CustomYieldInstruction
    {
        private readonly Task task;

        /// <summary>
        /// Initializes a new instance with the specified
        /// <see cref="Task"/>.
        /// </summary>
        public WaitForTaskCompleted(Task task)
        {
            this.task = task;
        }

        /// <summary>
        /// Returns whether or not the yield instruction needs to
        /// keep waiting.
        /// </summary>
        public override bool keepWaiting
        {
            // A faulted or cancelled task also counts as completed, so the wait ends without
            // surfacing the error.
            get { return !this.task.IsCompleted; }
        }
    }
}
