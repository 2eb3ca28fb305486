/*
 * Static registry that maps a type to a single registered object, shared by the whole app and
 * guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Welralin.CommonUi
{
  public class Services
  {
    private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
    private static readonly object _servicesLock = new object();

    /// <summary>
    /// Registers the object under its own type and each base type up to object, stopping at a
    /// generic or primitive type, and optionally under every interface it implements.
    /// Dictionary.Add throws if a type is already registered.
    /// </summary>
    public static void Register(object service, bool registerInterfaces = false)
    {
      lock (_servicesLock)
      {
        Type type = service.GetType();
        Type objectType = typeof(object);

        if (registerInterfaces)
        {
          foreach (var value in type.GetTypeInfo().ImplementedInterfaces)
          {
            _services.Add(value, service);
          }
        }

        while (type != null && type != objectType && !type.GetTypeInfo().IsGenericType && !type.GetTypeInfo().IsPrimitive)
        {
          _services.Add(type, service);
          type = type.GetTypeInfo().BaseType;
        }
      }
    }

    public static T Get<T>() where T : class
    {
      object result = null;

      lock (_servicesLock)
      {
        // Returns null when nothing is registered under exactly typeof(T).
        _services.TryGetValue(typeof(T), out result);
      }

      return result as T;
    }
  }
}
