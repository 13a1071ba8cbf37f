// Stand-in for TinyIoC's container: registrations by type (instance, singleton, multi-instance) and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    /// <summary>
    /// A dependency container. Each registered type maps to one registration; registering the same
    /// type again replaces the earlier registration (and drops its singleton). Types that are not
    /// registered but are concrete classes are built on each resolve, through the public constructor
    /// with the most parameters that can all be resolved.
    /// </summary>
    public class TinyIoCContainer
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

        [ThreadStatic]
        private static HashSet<Type> _building;

        /// <summary>
        /// Registers RegisterImplementation for RegisterType, as a singleton.
        /// </summary>
        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            var implementation = typeof(RegisterImplementation);
            if (implementation.IsAbstract || implementation.IsInterface)
            {
                throw new InvalidOperationException($"{implementation.FullName} cannot be constructed, so it cannot be registered for {typeof(RegisterType).FullName}.");
            }

            var registration = new Registration(implementation) { IsSingleton = true };
            Add(typeof(RegisterType), registration);
            return new RegisterOptions(registration);
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        /// <summary>
        /// Gives the registered object for the type, or builds a concrete class that is not
        /// registered. Throws InvalidOperationException when neither is possible.
        /// </summary>
        public object Resolve(Type resolveType)
        {
            if (resolveType == null)
            {
                throw new ArgumentNullException(nameof(resolveType));
            }

            Registration registration = Find(resolveType);
            if (registration == null)
            {
                if (!IsConstructible(resolveType))
                {
                    throw new InvalidOperationException($"Unable to resolve type: {resolveType.FullName} (not registered and not a concrete class).");
                }

                return Build(resolveType);
            }

            if (!registration.IsSingleton)
            {
                return Build(registration.Implementation);
            }

            lock (registration)
            {
                if (registration.Instance == null)
                {
                    registration.Instance = Build(registration.Implementation);
                }

                return registration.Instance;
            }
        }

        private void Add(Type registerType, Registration registration)
        {
            lock (_sync)
            {
                _registrations[registerType] = registration;
            }
        }

        private Registration Find(Type type)
        {
            lock (_sync)
            {
                return _registrations.TryGetValue(type, out Registration registration) ? registration : null;
            }
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass
                && !type.IsAbstract
                && !type.IsArray
                && !type.ContainsGenericParameters
                && type != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(type);
        }

        private bool CanResolve(Type type, HashSet<Type> visiting)
        {
            if (Find(type) != null)
            {
                return true;
            }

            if (!IsConstructible(type) || visiting.Contains(type))
            {
                return false;
            }

            visiting.Add(type);
            try
            {
                return ChooseConstructor(type, visiting) != null;
            }
            finally
            {
                visiting.Remove(type);
            }
        }

        /// <summary>
        /// The public constructor with the most parameters of which each can be resolved (or has a
        /// default value), or null when there is none.
        /// </summary>
        private ConstructorInfo ChooseConstructor(Type type, HashSet<Type> visiting)
        {
            return type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, visiting)));
        }

        private object Build(Type type)
        {
            if (_building == null)
            {
                _building = new HashSet<Type>();
            }

            if (!_building.Add(type))
            {
                throw new InvalidOperationException($"Unable to resolve type: {type.FullName} depends on itself.");
            }

            try
            {
                ConstructorInfo constructor = ChooseConstructor(type, new HashSet<Type> { type });
                if (constructor == null)
                {
                    throw new InvalidOperationException($"Unable to resolve type: {type.FullName} has no public constructor whose parameters can all be resolved.");
                }

                var visiting = new HashSet<Type> { type };
                object[] arguments = constructor.GetParameters()
                    .Select(p => p.HasDefaultValue && !CanResolve(p.ParameterType, visiting) ? p.DefaultValue : Resolve(p.ParameterType))
                    .ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw new InvalidOperationException($"Unable to resolve type: the constructor of {type.FullName} threw: {e.InnerException.Message}", e.InnerException);
                }
            }
            finally
            {
                _building.Remove(type);
            }
        }

        internal sealed class Registration
        {
            public Registration(Type implementation)
            {
                Implementation = implementation;
            }

            public Type Implementation { get; }
            public bool IsSingleton { get; set; }
            public object Instance { get; set; }
        }

        /// <summary>
        /// Lifetime of a type registration.
        /// </summary>
        public sealed class RegisterOptions
        {
            private readonly Registration _registration;

            internal RegisterOptions(Registration registration)
            {
                _registration = registration;
            }

            /// <summary>
            /// One object, made at the first resolve and given to every later one.
            /// </summary>
            public RegisterOptions AsSingleton()
            {
                _registration.IsSingleton = true;
                return this;
            }
        }
    }
}
