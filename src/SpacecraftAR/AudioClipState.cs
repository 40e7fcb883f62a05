using UnityEngine;

namespace SpacecraftAR
{
	/// <summary>
	/// A state machine behavior that plays an audio clip
	/// when a state is entered or exited.
	/// </summary>
	public class AudioClipState : StateMachineBehaviour
	{
		/// <summary>
		/// Signifies which part of a state that an
		/// audio clip should play when processed.
		/// </summary>
		private enum AudioClipAlignment
		{
			Enter,
			Exit
		}

		[SerializeField]
		private AudioClip clip;
		[SerializeField]
		private AudioClipAlignment alignment;
		[SerializeField]
		private float volume = 1.0f;

		/// <summary>
		/// Called when the animator enters the state
		/// </summary>
		public override void OnStateEnter(
			Animator animator,
			AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (this.alignment == AudioClipAlignment.Enter)
			{
				PlayAudioClip(animator.gameObject);
			}
		}

		/// <summary>
		/// Called when the animator exits the state
		/// </summary>
		public override void OnStateExit(
			Animator animator,
			AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (this.alignment == AudioClipAlignment.Exit)
			{
				PlayAudioClip(animator.gameObject);
			}
		}

		/// <summary>
		/// Plays the configured audio clip on a game object
		/// with the audio source component
		/// </summary>
		private void PlayAudioClip(GameObject obj)
		{
			if (this.clip == null)
			{
				return;
			}

			// Needs an AudioSource on the animator's object. The clip is skipped when the source
			// is missing or disabled.
			var source = obj.GetComponent<AudioSource>();

			if (source == null)
			{
				return;
			}

			if (source.enabled)
			{
				// Setting volume changes the source's volume for all its playback, not only this
				// clip.
				source.volume = this.volume;
				source.PlayOneShot(this.clip);
			}
		}
	}
}
