// Stand-in for the TinyIoC package: a container with singletons and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyIoC
{
    public class TinyIoCContainer
    {
        readonly object _lock = new object();
        readonly Dictionary<Type, RegisterOptions> _registrations = new Dictionary<Type, RegisterOptions>();

        /// <summary>
        /// Registers TImpl for TInterface, one instance shared unless AsMultiInstance is called.
        /// </summary>
        public RegisterOptions Register<TInterface, TImpl>()
            where TImpl : TInterface
        {
            return Add(typeof(TInterface), typeof(TImpl), true);
        }

        /// <summary>
        /// Registers a concrete type, a new instance each time.
        /// </summary>
        public RegisterOptions Register<T>()
        {
            return Add(typeof(T), typeof(T), false);
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        /// <summary>
        /// A registered type, or an unregistered concrete class, built through its greediest
        /// constructor whose parameters all resolve.
        /// </summary>
        public object Resolve(Type type)
        {
            lock (_lock)
            {
                if (!_registrations.TryGetValue(type, out var registration))
                {
                    return Create(type);
                }
                if (!registration.Singleton)
                {
                    return Create(registration.Implementation);
                }
                return registration.Instance ?? (registration.Instance = Create(registration.Implementation));
            }
        }

        RegisterOptions Add(Type type, Type implementation, bool singleton)
        {
            var registration = new RegisterOptions(implementation, singleton);
            lock (_lock)
            {
                _registrations[type] = registration;
            }
            return registration;
        }

        object Create(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            if (constructor == null)
            {
                throw new InvalidOperationException($"Cannot resolve {type.FullName}");
            }
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        bool CanResolve(Type type)
        {
            return _registrations.ContainsKey(type)
                || (type.IsClass && !type.IsAbstract && !type.IsArray && type != typeof(string));
        }

        /// <summary>
        /// One registration; its lifetime can be changed after Register.
        /// </summary>
        public class RegisterOptions
        {
            internal RegisterOptions(Type implementation, bool singleton)
            {
                Implementation = implementation;
                Singleton = singleton;
            }

            internal Type Implementation { get; }

            internal bool Singleton { get; private set; }

            internal object Instance { get; set; }

            public RegisterOptions AsSingleton()
            {
                Singleton = true;
                return this;
            }

            public RegisterOptions AsMultiInstance()
            {
                Singleton = false;
                Instance = null;
                return this;
            }
        }
    }
}
