/*
 * Asset holding one view controller prefab, assigned in the inspector and exposed read-only.
 */
using UnityEngine;

namespace SpacecraftAR
{
    [CreateAssetMenu(menuName = "SpacecraftAR/UI/Navigation View")]
    public class NavigationView : ScriptableObject
    {
        [SerializeField]
        private NavigationViewController viewPrefab;

        public NavigationViewController ViewPrefab { get { return viewPrefab; } }
    }
}
