// Stand-in for Zenject's attributes, lifecycle interfaces and exception (namespace Zenject): a small
// working replacement written from the game's calls.
using System;

namespace Zenject
{
    /// <summary>Marks a field or property that the container fills; Optional ones may stay unset.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class InjectAttribute : Attribute
    {
        public bool Optional { get; set; }
    }

    /// <summary>Same as [Inject(Optional = true)].</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class InjectOptionalAttribute : InjectAttribute
    {
        public InjectOptionalAttribute()
        {
            Optional = true;
        }
    }

    /// <summary>Called once the scene's container is built (at the SceneContext's Start).</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>Called every frame (the SceneContext's Update).</summary>
    public interface ITickable
    {
        void Tick();
    }

    /// <summary>Called after every IDisposable.Dispose when the context ends.</summary>
    public interface ILateDisposable
    {
        void LateDispose();
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }

        public ZenjectException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
