// Stand-in for Zenject's DiContainer and its binding syntax (namespace Zenject): a small working
// replacement. Bindings are found by contract type in this container, then in its parents; AsSingle gives
// one instance per binding, shared by all its contracts; [Inject] fields and properties are filled by
// reflection (private ones of base classes too).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        private const BindingFlags MemberFlags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, InjectMember[]> _membersByType = new Dictionary<Type, InjectMember[]>();

        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly List<object> _injectQueue = new List<object>();
        private readonly HashSet<object> _injected = new HashSet<object>(ReferenceEqualityComparer.Instance);

        public DiContainer() : this(null)
        {
        }

        public DiContainer(DiContainer parentContainer)
        {
            ParentContainer = parentContainer;
            Bind<DiContainer>().FromInstance(this);
        }

        public DiContainer ParentContainer { get; }

        // ---- Binding ----

        public ConcreteBinder<TContract> Bind<TContract>()
        {
            return new ConcreteBinder<TContract>(AddBinding(typeof(TContract), new[] { typeof(TContract) }));
        }

        /// <summary>Binds T and every interface T implements (lifecycle interfaces included).</summary>
        public ConcreteBinder<T> BindInterfacesAndSelfTo<T>()
        {
            return new ConcreteBinder<T>(AddBinding(typeof(T), SelfAndInterfaces(typeof(T))));
        }

        public ConcreteBinder<TContract> BindInstance<TContract>(TContract instance)
        {
            return Bind<TContract>().FromInstance(instance);
        }

        /// <summary>Declares a signal: one instance of T in this container, found by [Inject] here and in children.</summary>
        public ConcreteBinder<TSignal> DeclareSignal<TSignal>()
        {
            return Bind<TSignal>().AsSingle();
        }

        /// <summary>Queues an instance that the container did not make; it is injected when the container is built.</summary>
        public void QueueForInject(object instance)
        {
            if (instance == null)
            {
                throw new ZenjectException("QueueForInject was given null.");
            }
            _injectQueue.Add(instance);
        }

        // ---- Resolving ----

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            return TryResolve(type) ?? throw new ZenjectException(
                $"Unable to resolve '{type.Name}': nothing is bound to it in this container or its parents.");
        }

        /// <summary>The instance bound to the type here, else in the nearest parent that binds it; null if none.</summary>
        public object TryResolve(Type type)
        {
            for (var container = this; container != null; container = container.ParentContainer)
            {
                var binding = container.FindBinding(type);
                if (binding != null)
                {
                    return container.GetInstance(binding);
                }
            }
            return null;
        }

        /// <summary>Creates the NonLazy bindings (in binding order), then injects the queued instances.</summary>
        public void ResolveRoots()
        {
            foreach (var binding in _bindings.ToList())
            {
                if (binding.NonLazy)
                {
                    GetInstance(binding);
                }
            }
            var queue = _injectQueue.ToList();
            _injectQueue.Clear();
            foreach (var instance in queue)
            {
                if (!_injected.Contains(instance))
                {
                    Inject(instance);
                }
            }
        }

        // ---- Injection ----

        /// <summary>Fills the [Inject] fields and properties of the object (base classes too).</summary>
        public void Inject(object injectable)
        {
            if (injectable == null)
            {
                throw new ZenjectException("Inject was given null.");
            }
            _injected.Add(injectable);
            foreach (var member in GetInjectMembers(injectable.GetType()))
            {
                // A List<T> member is looked up as a binding of that list type itself, so it stays
                // empty unless a list is bound, or fails when required, unlike Zenject, which
                // gathers every match of T into it.
                var value = TryResolve(member.Type);
                if (value == null)
                {
                    if (member.Optional)
                    {
                        continue;
                    }
                    throw new ZenjectException(
                        $"Unable to resolve '{member.Type.Name}' for member '{member.Name}' while injecting " +
                        $"'{injectable.GetType().Name}': nothing is bound to it in this container or its parents.");
                }
                member.Set(injectable, value);
            }
        }

        /// <summary>Injects every MonoBehaviour on the object and its children, inactive ones too.</summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour != null)
                {
                    Inject(behaviour);
                }
            }
        }

        internal bool WasInjected(object instance)
        {
            return _injected.Contains(instance);
        }

        /// <summary>Binds an existing instance under the given contracts (scene bindings).</summary>
        internal void BindExisting(object instance, IEnumerable<Type> contracts)
        {
            var binding = AddBinding(instance.GetType(), contracts.Distinct().ToArray());
            binding.Source = BindingSource.Instance;
            binding.Instance = instance;
        }

        /// <summary>The instances of this container's bindings that have T among their contracts, in binding order.</summary>
        internal List<T> ResolveAllOwn<T>()
        {
            var result = new List<T>();
            foreach (var binding in _bindings.ToList())
            {
                if (Array.IndexOf(binding.Contracts, typeof(T)) >= 0 && GetInstance(binding) is T item && !result.Contains(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        // ---- Internals ----

        private Binding AddBinding(Type concrete, Type[] contracts)
        {
            var binding = new Binding { Concrete = concrete, Contracts = contracts };
            _bindings.Add(binding);
            return binding;
        }

        private static Type[] SelfAndInterfaces(Type type)
        {
            return new[] { type }.Concat(type.GetInterfaces()).ToArray();
        }

        private Binding FindBinding(Type type)
        {
            Binding found = null;
            foreach (var binding in _bindings)
            {
                if (Array.IndexOf(binding.Contracts, type) < 0)
                {
                    continue;
                }
                if (found != null)
                {
                    throw new ZenjectException(
                        $"Found multiple bindings for '{type.Name}' in one container when only one was expected.");
                }
                found = binding;
            }
            return found;
        }

        private object GetInstance(Binding binding)
        {
            if (binding.Source == BindingSource.Instance)
            {
                return binding.Instance;
            }
            if (binding.Single && binding.Instance != null)
            {
                return binding.Instance;
            }
            switch (binding.Source)
            {
                case BindingSource.NewGameObject:
                    using (Player.DeferAwake())
                    {
                        var gameObject = new GameObject(binding.Concrete.Name);
                        var component = gameObject.AddComponent(binding.Concrete);
                        Remember(binding, component);
                        InjectGameObject(gameObject);
                        return component;
                    }
                case BindingSource.PrefabResource:
                {
                    var prefab = Resources.Load<GameObject>(binding.Resource);
                    if (prefab == null)
                    {
                        throw new ZenjectException(
                            $"Prefab resource '{binding.Resource}' bound for '{binding.Concrete.Name}' was not found.");
                    }
                    using (Player.DeferAwake())
                    {
                        var gameObject = Object.Instantiate<GameObject>(prefab);
                        var component = gameObject.GetComponentsInChildren<Component>(true)
                            .FirstOrDefault(c => binding.Concrete.IsInstanceOfType(c));
                        if (component == null)
                        {
                            throw new ZenjectException(
                                $"Prefab resource '{binding.Resource}' has no component of type '{binding.Concrete.Name}'.");
                        }
                        Remember(binding, component);
                        InjectGameObject(gameObject);
                        return component;
                    }
                }
                default:
                {
                    var instance = Construct(binding.Concrete);
                    Remember(binding, instance);
                    Inject(instance);
                    return instance;
                }
            }
        }

        // A singleton is remembered before it is injected, so that injection cycles end.
        private static void Remember(Binding binding, object instance)
        {
            if (binding.Single)
            {
                binding.Instance = instance;
            }
        }

        private object Construct(Type type)
        {
            if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                throw new ZenjectException(
                    $"Cannot create '{type.Name}' with a constructor: bind it FromInstance, " +
                    "FromNewComponentOnNewGameObject or FromComponentInNewPrefabResource.");
            }
            // The constructor is chosen only by fewest parameters, public ones first; an [Inject]
            // mark on a constructor is ignored in this stub, unlike Zenject, which takes the
            // marked one when there are several.
            var constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public)
                .OrderBy(c => c.GetParameters().Length).FirstOrDefault()
                ?? type.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)
                    .OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
            {
                return Activator.CreateInstance(type);
            }
            var arguments = constructor.GetParameters().Select(p =>
            {
                var value = TryResolve(p.ParameterType);
                if (value == null && !p.HasDefaultValue)
                {
                    throw new ZenjectException(
                        $"Unable to resolve '{p.ParameterType.Name}' for constructor parameter '{p.Name}' of '{type.Name}'.");
                }
                return value ?? p.DefaultValue;
            }).ToArray();
            return constructor.Invoke(arguments);
        }

        /// <summary>
        /// Only [Inject] fields and properties are gathered; an [Inject] method is never called in
        /// this stub, unlike Zenject, which calls such methods as part of injection.
        /// </summary>
        private static InjectMember[] GetInjectMembers(Type type)
        {
            lock (_membersByType)
            {
                if (_membersByType.TryGetValue(type, out var cached))
                {
                    return cached;
                }
                var hierarchy = new List<Type>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    hierarchy.Insert(0, t);
                }
                var members = new List<InjectMember>();
                foreach (var t in hierarchy)
                {
                    foreach (var field in t.GetFields(MemberFlags))
                    {
                        var attribute = field.GetCustomAttribute<InjectAttribute>(false);
                        if (attribute != null)
                        {
                            members.Add(new InjectMember(field.Name, field.FieldType, attribute.Optional, field.SetValue));
                        }
                    }
                    foreach (var property in t.GetProperties(MemberFlags))
                    {
                        var attribute = property.GetCustomAttribute<InjectAttribute>(false);
                        var setter = property.GetSetMethod(true);
                        if (attribute != null && setter != null)
                        {
                            members.Add(new InjectMember(property.Name, property.PropertyType, attribute.Optional,
                                (target, value) => setter.Invoke(target, new[] { value })));
                        }
                    }
                }
                return _membersByType[type] = members.ToArray();
            }
        }

        private sealed record InjectMember(string Name, Type Type, bool Optional, Action<object, object> Set);
    }

    internal enum BindingSource
    {
        New,
        Instance,
        NewGameObject,
        PrefabResource,
    }

    internal sealed class Binding
    {
        public Type Concrete;
        public Type[] Contracts;
        public BindingSource Source;
        public object Instance;
        public string Resource;
        public bool Single;
        public bool NonLazy;
    }

    /// <summary>The fluent part of a binding: where the instance comes from, its scope, NonLazy.</summary>
    public class ConcreteBinder<TContract>
    {
        private readonly Binding _binding;

        internal ConcreteBinder(Binding binding)
        {
            _binding = binding;
        }

        public ConcreteBinder<TContract> FromInstance(TContract instance)
        {
            if (instance == null || (instance is Object unityObject && unityObject == null))
            {
                throw new ZenjectException($"FromInstance was given no instance for '{_binding.Concrete.Name}'.");
            }
            if (!_binding.Concrete.IsInstanceOfType(instance))
            {
                throw new ZenjectException(
                    $"FromInstance was given a '{instance.GetType().Name}', which is not a '{_binding.Concrete.Name}'.");
            }
            _binding.Source = BindingSource.Instance;
            _binding.Instance = instance;
            return this;
        }

        /// <summary>A new GameObject named after the type gets the component; injected before its Awake.</summary>
        public ConcreteBinder<TContract> FromNewComponentOnNewGameObject()
        {
            _binding.Source = BindingSource.NewGameObject;
            return this;
        }

        /// <summary>Instantiates Resources/name, injects the whole copy before Awake, takes the component of the type.</summary>
        public ConcreteBinder<TContract> FromComponentInNewPrefabResource(string resourcePath)
        {
            _binding.Source = BindingSource.PrefabResource;
            _binding.Resource = resourcePath;
            return this;
        }

        public ConcreteBinder<TContract> AsSingle()
        {
            _binding.Single = true;
            return this;
        }

        /// <summary>The instance is made when the container is built instead of on first resolve.</summary>
        public void NonLazy()
        {
            _binding.NonLazy = true;
        }
    }
}
