// Stand-in for the Unity.AutoRegistration package (not served here): the calls that
// CustomServiceHostFactory makes. It loads the assemblies of a folder and registers, in the
// Unity container, the types that the include rules pick, skipping what the exclude rules name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity;

namespace Unity.AutoRegistration
{
    public static class AutoRegistrationExtensions
    {
        public static AutoRegistration ConfigureAutoRegistration(this IUnityContainer container)
        {
            return new AutoRegistration(container);
        }
    }

    public class AutoRegistration
    {
        private readonly IUnityContainer _container;
        private readonly List<string> _assemblyFiles = new List<string>();
        private readonly List<Predicate<AssemblyName>> _assemblyExcludes = new List<Predicate<AssemblyName>>();
        private readonly List<Predicate<Type>> _typeExcludes = new List<Predicate<Type>>();
        private readonly List<KeyValuePair<Predicate<Type>, Action<Type, IUnityContainer>>> _includes =
            new List<KeyValuePair<Predicate<Type>, Action<Type, IUnityContainer>>>();

        public AutoRegistration(IUnityContainer container)
        {
            _container = container;
        }

        public AutoRegistration LoadAllAssemblies(string path, bool includeSubDirectories)
        {
            _assemblyFiles.AddRange(Directory.GetFiles(path, "*.dll",
                includeSubDirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
            return this;
        }

        /// <summary>Leaves out the framework's assemblies and those of Microsoft and System.</summary>
        public AutoRegistration ExcludeSystemAssemblies()
        {
            _assemblyExcludes.Add(name => name.Name == "mscorlib" || name.Name == "netstandard" ||
                                          name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft"));
            return this;
        }

        public AutoRegistration Exclude(Predicate<Type> filter)
        {
            _typeExcludes.Add(filter);
            return this;
        }

        public AutoRegistration Include(Predicate<Type> filter, Action<Type, IUnityContainer> registration)
        {
            _includes.Add(new KeyValuePair<Predicate<Type>, Action<Type, IUnityContainer>>(filter, registration));
            return this;
        }

        public IUnityContainer ApplyAutoRegistration()
        {
            var types = _assemblyFiles
                .Select(AssemblyName.GetAssemblyName)
                .Where(name => !_assemblyExcludes.Any(exclude => exclude(name)))
                .SelectMany(name => Assembly.Load(name).GetTypes())
                .Where(type => !_typeExcludes.Any(exclude => exclude(type)));

            foreach (var type in types)
            {
                foreach (var include in _includes.Where(include => include.Key(type)))
                {
                    include.Value(type, _container);
                }
            }

            return _container;
        }
    }

    public static class If
    {
        /// <summary>A class that implements the interface named like it with an "I" before.</summary>
        public static bool ImplementsITypeName(Type type)
        {
            return type.IsClass && !type.IsAbstract && type.GetInterface("I" + type.Name) != null;
        }
    }

    public static class Then
    {
        /// <summary>Registers the type as the interface named like it with an "I" before.</summary>
        public static Action<Type, IUnityContainer> Register()
        {
            return (type, container) => container.RegisterType(type.GetInterface("I" + type.Name), type);
        }
    }
}
