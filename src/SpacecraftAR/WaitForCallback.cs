using System;
using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// A yield instruction that waits for a callback to be invoked~
    /// 
    /// This should be used inside of a coroutine
    /// using the syntax: yield return new WaitForCallback(callback => ...);
    /// The call back will then wait until callback is invoked.
    /// 
    /// This also supports getting results with WaitForCallback<T>
    /// that returns a Result.
    /// </summary>
    public class WaitForCallback : CustomYieldInstruction
    {
        private bool done;

        /// <summary>
        /// Creates an instruction which waits for a callback
        /// to be invoked.
        /// </summary>
        /// <param name="callback"></param>
        public WaitForCallback(Action<Action> callback)
        {
            // The callback is invoked in the constructor, so the awaited work starts as soon as
            // the instruction is created. A synchronous call completes the wait before the first
            // yield.
            callback.Invoke(InnerCallback);
        }

        private void InnerCallback()
        {
            // Later invocations are ignored; only the first one ends the wait.
            if (this.done)
            {
                return;
            }
            this.done = true;
        }

        /// <summary>
        /// Gets whether or not the CustomYieldInstruction should keep waiting.
        /// </summary>
        public override bool keepWaiting
        {
            get { return !this.done; }
        }
    }

    /// <summary>
    /// A yield instruction that waits for a callback to be invoked~
    /// 
    /// This should be used inside of a coroutine
    /// using the syntax: yield return new WaitForCallback(callback => ...);
    /// The call back will then wait until callback is invoked.
    /// 
    /// This also supports getting results with WaitForCallback<T>
    /// that returns a <see cref="Result"/>.
    /// </summary>
    public class WaitForCallback<T> : CustomYieldInstruction
    {
        private bool done;

        /// <summary>
        /// Creates an instruction which waits for a callback
        /// to be invoked.
        /// </summary>
        /// <param name="callback"></param>
        public WaitForCallback(Action<Action<T>> callback)
        {
            // The callback is invoked at construction, the same as in the non-generic form.
            callback.Invoke(InnerCallback);
        }

        public T Result { get; private set; }

        private void InnerCallback(T result)
        {
            if (this.done)
            {
                return;
            }
            // Only the first result is kept; later calls cannot overwrite it.
            this.done = true;
            this.Result = result;
        }

        /// <summary>
        /// Gets whether or not the CustomYieldInstruction should keep waiting.
        /// </summary>
        public override bool keepWaiting
        {
            get { return !this.done; }
        }
    }
}
