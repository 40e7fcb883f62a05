/*
 * Checks that a ServiceInjector, activated with a list of ScriptableObjects, registers them with
 * ServiceLocator by type. A type no injector offers locates as null. A second injector offering an
 * already registered type surfaces an ArgumentException through the engine, and the first
 * registration stays.
 */
using System;
using SpacecraftAR.Example;
using UnityEngine;
using Xunit;

namespace SpacecraftAR.Tests
{
    public class ServiceTests : World
    {
        [Fact]
        public void ServiceInjectorRegistersItsServicesForTheLocator()
        {
            var localization = ScriptableObject.CreateInstance<LocalizationService>();
            var factory = ScriptableObject.CreateInstance<VehicleFactory>();
            var services = new GameObject("Services");
            // Kept inactive so the services field is filled in before activation runs the
            // injector.
            services.SetActive(false);
            Scene.Add<ServiceInjector>(services, "services", new ScriptableObject[] { localization, ScriptableObject.CreateInstance<NavigationView>(), factory });
            services.SetActive(true);

            Assert.Same(localization, ServiceLocator.LocateService<LocalizationService>());
            Assert.Same(factory, ServiceLocator.LocateService<VehicleFactory>());
            Assert.Null(ServiceLocator.LocateService<VehicleDatabase>());

            var again = new GameObject("More services");
            again.SetActive(false);
            Scene.Add<ServiceInjector>(again, "services", new ScriptableObject[] { ScriptableObject.CreateInstance<VehicleFactory>() });
            again.SetActive(true);
            Assert.IsType<ArgumentException>(Assert.Single(Engine.Exceptions));
            Assert.Same(factory, ServiceLocator.LocateService<VehicleFactory>());
        }
    }
}
