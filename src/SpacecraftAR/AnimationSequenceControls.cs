/*
 * Turns taps on the previous and next arrows into C# events plus inspector UnityEvents, and lets
 * other code grey out either arrow and set the title. Tap handlers are attached in OnEnable and
 * removed in OnDisable, so a disabled control ignores taps and re-enabling does not stack a second
 * handler.
 */
using System;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SpacecraftAR
{
    public class AnimationSequenceControls : MonoBehaviour
    {
        /// <summary>
        /// Raised before the matching UnityEvent, and only if something has subscribed.
        /// </summary>
        public event Action AnimationSequenceDecremented;

        public event Action AnimationSequenceIncremented;
        
        [Header( "Components" )]
        [SerializeField] private TapGesture prevButton;
        [SerializeField] private Image prevButtonImage;
        [SerializeField] private TapGesture nextButton;
        [SerializeField] private Image nextButtonImage;
        [SerializeField] private Text titleText;

        [Header( "Events" )]
        [SerializeField] private UnityEvent onAnimationDecremented;
        [SerializeField] private UnityEvent onAnimationIncremented;

        private void OnEnable()
        {
            prevButton.Tapped += DecrementAnimationSequenceHandler;
            nextButton.Tapped += IncrementAnimationSequenceHandler;
        }

        private void OnDisable()
        {
            prevButton.Tapped -= DecrementAnimationSequenceHandler;
            nextButton.Tapped -= IncrementAnimationSequenceHandler;
        }

        public void TogglePrevArrow( bool on )
        {
            // Only the tint changes; taps on a greyed arrow still raise both events, because the
            // handlers do not check this state.
            prevButtonImage.color = on ? Color.white : Color.gray;
        }

        public void ToggleNextArrow( bool on )
        {
            nextButtonImage.color = on ? Color.white : Color.gray;
        }

        public void SetAnimationTitle( string text ) { titleText.text = text; }
        
        private void DecrementAnimationSequenceHandler( object sender, EventArgs eventArgs )
        {
            AnimationSequenceDecremented?.Invoke();
            onAnimationDecremented.Invoke();
        }

        private void IncrementAnimationSequenceHandler( object sender, EventArgs eventArgs )
        {
            AnimationSequenceIncremented?.Invoke();
            onAnimationIncremented.Invoke();
        }
    }
}
