// Stand-in for Zenject's contexts and installers (namespace Zenject): SceneContext builds one container per
// scene from its installers, injects the scene's MonoBehaviours and runs the lifecycle of bound objects
// (IInitializable at its Start, ITickable at its Update, IDisposable then ILateDisposable at its OnDestroy).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        /// <summary>The container being built; set by the context before InstallBindings.</summary>
        protected internal DiContainer Container { get; set; }

        public abstract void InstallBindings();
    }

    public abstract class MonoInstaller<TDerived> : MonoInstaller
        where TDerived : MonoInstaller<TDerived>
    {
    }

    public abstract class ScriptableObjectInstaller : ScriptableObject
    {
        /// <summary>The container being built; set by the context before InstallBindings.</summary>
        protected internal DiContainer Container { get; set; }

        public abstract void InstallBindings();
    }

    public abstract class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller
        where TDerived : ScriptableObjectInstaller<TDerived>
    {
    }

    /// <summary>
    /// Binds components of the scene as Zenject's ZenjectBinding does: each component as an instance under
    /// its own type, its interfaces, or both. Read by SceneContext.Run before the installers.
    /// </summary>
    public class ZenjectBinding : MonoBehaviour
    {
        public enum BindTypes
        {
            Self,
            AllInterfaces,
            AllInterfacesAndSelf,
        }

        public Component[] Components = new Component[0];
        public BindTypes BindType = BindTypes.Self;
    }

    public abstract class Context : MonoBehaviour
    {
        public abstract DiContainer Container { get; }
    }

    /// <summary>
    /// One per scene. The host adds installers, then calls Run() after the scene's objects exist and before
    /// their Awake (inside Player.DeferAwake).
    /// </summary>
    public class SceneContext : Context
    {
        public List<ScriptableObjectInstaller> ScriptableObjectInstallers = new List<ScriptableObjectInstaller>();
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        private DiContainer _container;
        private List<IInitializable> _initializables = new List<IInitializable>();
        private List<ITickable> _tickables = new List<ITickable>();
        private List<IDisposable> _disposables = new List<IDisposable>();
        private List<ILateDisposable> _lateDisposables = new List<ILateDisposable>();
        private bool _initialized;
        private bool _disposed;

        /// <summary>The container that this scene's container falls back to; none unless set before Run.</summary>
        public DiContainer ParentContainer { get; set; }

        public override DiContainer Container => _container;

        /// <summary>
        /// Builds the container: scene ZenjectBindings, ScriptableObject installers then MonoInstallers (in list
        /// order), NonLazy bindings, queued instances, then every not yet injected MonoBehaviour of the active
        /// scene (inactive ones too); finally gathers the lifecycle objects among the bindings, in binding order.
        /// </summary>
        public void Run()
        {
            if (_container != null)
            {
                throw new ZenjectException("SceneContext.Run was called twice.");
            }
            _container = new DiContainer(ParentContainer);

            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                foreach (var binding in root.GetComponentsInChildren<ZenjectBinding>(true))
                {
                    Bind(binding);
                }
            }
            foreach (var installer in ScriptableObjectInstallers)
            {
                installer.Container = _container;
                installer.InstallBindings();
            }
            foreach (var installer in Installers)
            {
                installer.Container = _container;
                installer.InstallBindings();
            }

            _container.ResolveRoots();

            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (behaviour != null && !_container.WasInjected(behaviour))
                    {
                        _container.Inject(behaviour);
                    }
                }
            }

            _initializables = _container.ResolveAllOwn<IInitializable>();
            _tickables = _container.ResolveAllOwn<ITickable>();
            _disposables = _container.ResolveAllOwn<IDisposable>();
            _lateDisposables = _container.ResolveAllOwn<ILateDisposable>();
        }

        private void Bind(ZenjectBinding binding)
        {
            foreach (var component in binding.Components)
            {
                if (component == null)
                {
                    continue;
                }
                var contracts = new List<Type>();
                if (binding.BindType != ZenjectBinding.BindTypes.AllInterfaces)
                {
                    contracts.Add(component.GetType());
                }
                if (binding.BindType != ZenjectBinding.BindTypes.Self)
                {
                    contracts.AddRange(component.GetType().GetInterfaces());
                }
                _container.BindExisting(component, contracts);
            }
        }

        private void Start()
        {
            if (_container == null || _initialized)
            {
                return;
            }
            _initialized = true;
            foreach (var initializable in _initializables)
            {
                try
                {
                    initializable.Initialize();
                }
                catch (Exception e)
                {
                    throw new ZenjectException(
                        $"Error occurred while initializing IInitializable with type '{initializable.GetType().Name}'.", e);
                }
            }
        }

        private void Update()
        {
            if (!_initialized || _disposed)
            {
                return;
            }
            foreach (var tickable in _tickables.ToArray())
            {
                tickable.Tick();
            }
        }

        // Disposes in the reverse of binding order, as Zenject does, then late-disposes likewise.
        private void OnDestroy()
        {
            if (_container == null || _disposed)
            {
                return;
            }
            _disposed = true;
            for (var i = _disposables.Count - 1; i >= 0; i--)
            {
                try
                {
                    _disposables[i].Dispose();
                }
                catch (Exception e)
                {
                    throw new ZenjectException(
                        $"Error occurred while disposing IDisposable with type '{_disposables[i].GetType().Name}'.", e);
                }
            }
            for (var i = _lateDisposables.Count - 1; i >= 0; i--)
            {
                _lateDisposables[i].LateDispose();
            }
        }
    }
}
