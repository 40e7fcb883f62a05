namespace SpacecraftAR
{
    // A service registers itself with the ServiceLocator (ServiceInjector calls Register).
    public interface Service
    {
        void Register();
    }
}
