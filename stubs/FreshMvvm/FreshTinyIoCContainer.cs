// Stand-in for FreshMvvm's FreshTinyIoC container: instance registration, resolution and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FreshTinyIoC
{
    public class FreshTinyIoCContainer
    {
        public static FreshTinyIoCContainer Current { get; } = new FreshTinyIoCContainer();

        readonly Dictionary<(Type, string), object> _instances = new Dictionary<(Type, string), object>();

        /// <summary>
        /// Only instance registrations exist here, and Register returns nothing; TinyIoC's Register
        /// also takes types and factories and returns RegisterOptions.
        /// </summary>
        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            Register(typeof(RegisterType), instance, "");
        }

        public void Register<RegisterType, RegisterImplementation>(RegisterImplementation instance)
            where RegisterType : class where RegisterImplementation : class, RegisterType
        {
            Register(typeof(RegisterType), instance, "");
        }

        public void Unregister<RegisterType>()
        {
            lock (_instances) _instances.Remove((typeof(RegisterType), ""));
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        public object Resolve(Type resolveType)
        {
            return Resolve(resolveType, "");
        }

        internal void Register(Type type, object instance, string name)
        {
            lock (_instances) _instances[(type, name)] = instance;
        }

        internal object Resolve(Type type, string name)
        {
            lock (_instances)
                if (_instances.TryGetValue((type, name), out var instance)) return instance;
            if (name != "" || !CanBuild(type, 0))
                throw new InvalidOperationException($"Unable to resolve type: {type.FullName}" + (name != "" ? $" named '{name}'" : Missing(type)));
            return Build(type);
        }

        string Missing(Type type)
        {
            var ctor = type.IsClass && !type.IsAbstract ? Constructors(type).FirstOrDefault() : null;
            var missing = ctor?.GetParameters().Where(p => !IsRegistered(p.ParameterType) && !CanBuild(p.ParameterType, 1)).Select(p => p.ParameterType.Name);
            return missing != null && missing.Any() ? " (unresolved: " + string.Join(", ", missing) + ")" : "";
        }

        bool IsRegistered(Type type)
        {
            lock (_instances) return _instances.ContainsKey((type, ""));
        }

        // Unregistered concrete classes are built with the longest constructor whose parameters all resolve.
        bool CanBuild(Type type, int depth)
        {
            if (!type.IsClass || type.IsAbstract || type == typeof(string) || typeof(Delegate).IsAssignableFrom(type) || depth > 20) return false;
            return Constructors(type).Any(c => c.GetParameters().All(p => IsRegistered(p.ParameterType) || CanBuild(p.ParameterType, depth + 1)));
        }

        object Build(Type type)
        {
            var ctor = Constructors(type).First(c => c.GetParameters().All(p => IsRegistered(p.ParameterType) || CanBuild(p.ParameterType, 1)));
            var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType, "")).ToArray();
            try
            {
                return ctor.Invoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new InvalidOperationException($"Unable to resolve type: {type.FullName}", e.InnerException);
            }
        }

        static IEnumerable<ConstructorInfo> Constructors(Type type)
        {
            return type.GetConstructors().OrderByDescending(c => c.GetParameters().Length);
        }
    }
}
