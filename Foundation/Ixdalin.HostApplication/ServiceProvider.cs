using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixdalin.IoCServiceProvider
{
    /// <summary>When a wiring entry applies.</summary>
    public enum Condition
    {
        Allways
    }

    /// <summary>One named object: either a type created on first request (then kept) or a given instance.</summary>
    public class ObjectDefinition
    {
        public ObjectDefinition(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public ObjectDefinition(string name, object instance) : this(name, instance.GetType())
        {
            Instance = instance;
        }

        public string Name { get; }
        public Type Type { get; }
        public object Instance { get; internal set; }
    }

    /// <summary>A set of object definitions pushed on the context stack as one.</summary>
    public class ApplicationContext
    {
        public ApplicationContext(IEnumerable<ObjectDefinition> definitions)
        {
            Definitions = definitions.ToList();
        }

        public IList<ObjectDefinition> Definitions { get; }
    }

    /// <summary>
    /// A stack of contexts; lookups go from the top down. Constructor parameters of a created object are
    /// resolved by type from the stack, skipping the definition being created (so a decorator gets the inner one).
    /// </summary>
    public class StackedApplicationContextProvider
    {
        private readonly List<ApplicationContext> stack = new List<ApplicationContext>();

        public ApplicationContext PushContext(IEnumerable<ObjectDefinition> definitions)
        {
            var context = new ApplicationContext(definitions);
            lock (stack)
            {
                stack.Add(context);
            }

            return context;
        }

        /// <summary>Removes the top context.</summary>
        public void PopContext()
        {
            lock (stack)
            {
                stack.RemoveAt(stack.Count - 1);
            }
        }

        /// <summary>Removes this context wherever it stands.</summary>
        public void RemoveContext(ApplicationContext context)
        {
            lock (stack)
            {
                stack.Remove(context);
            }
        }

        public object GetObject(Type type, string name)
        {
            return GetObject(type, name, null);
        }

        private object GetObject(Type type, string name, ObjectDefinition skip)
        {
            ObjectDefinition definition;
            lock (stack)
            {
                definition = Enumerable.Reverse(stack).SelectMany(c => c.Definitions)
                    .FirstOrDefault(d => d != skip && (name == null || d.Name == name) && type.IsAssignableFrom(d.Type));
            }

            if (definition == null)
            {
                return null;
            }

            lock (definition)
            {
                return definition.Instance ?? (definition.Instance = Create(definition));
            }
        }

        private object Create(ObjectDefinition definition)
        {
            var constructor = definition.Type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => GetObject(p.ParameterType, null, definition)).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public static class ServiceProviderSetting<T> where T : new()
    {
        public static T AppContextProvider { get; } = new T();
    }

    public static class ServiceProvider
    {
        public static T GetObject<T>() where T : class
        {
            return (T)ServiceProviderSetting<StackedApplicationContextProvider>.AppContextProvider.GetObject(typeof(T), null);
        }

        /// <summary>Null when no object of that name and type is wired.</summary>
        public static T GetObject<T>(string name) where T : class
        {
            return (T)ServiceProviderSetting<StackedApplicationContextProvider>.AppContextProvider.GetObject(typeof(T), name);
        }
    }
}
