namespace SpacecraftAR
{
    // A null view matches any view (see NavigationAnimator.Transition).
    [System.Serializable]
    public class NavigationTransition
    {
        public NavigationView PrevView;
        public NavigationView NextView;
        public string Trigger;
    }
}
