/*
 * Keeps one service per type in a static dictionary shared by the whole app. The key is the
 * compile-time T, so a service is found only under the type it was registered as. Registering a
 * type twice throws, and looking up an unregistered type returns null.
 */
using System;
using System.Collections.Generic;

namespace SpacecraftAR
{
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static T LocateService<T>() where T : class, Service
        {
            var type = typeof(T);

            if (services.ContainsKey(type))
            {
                return (T)services[type];
            }

            return null;
        }

        public static void RegisterService<T>(T service) where T : Service
        {
            var type = typeof(T);

            if (services.ContainsKey(type))
            {
                throw new ArgumentException("A service of type " + type + " has already been registered.");
            }

            services[type] = service;
        }
    }
}
