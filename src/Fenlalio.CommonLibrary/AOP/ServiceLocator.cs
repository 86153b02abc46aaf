/*
 * Resolves a service by type from configuration. The appSetting named after the type's short name
 * holds a type name, which is instantiated once and then cached for the process.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;

namespace Fenlalio.CommonLibrary.AOP
{
    public static class ServiceLocator
    {
        static readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

        public static T GetService<T>() where T : class
        {
            return (T)_services.GetOrAdd(typeof(T), CreateService);
        }

        static object CreateService(Type serviceType)
        {
            string typeName = ConfigurationManager.AppSettings[serviceType.Name];
            // With no setting, null is returned and also cached, so later calls return null
            // without reading the configuration again.
            if (string.IsNullOrEmpty(typeName))
                return null;

            // Throws when the type can't be found; the type needs a public parameterless
            // constructor.
            return Activator.CreateInstance(Type.GetType(typeName, true));
        }
    }
}
