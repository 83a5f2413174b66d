// Stand-in for Odin Inspector (Sirenix.OdinInspector): the game imports the namespace but uses none of
// its inspector attributes; this one, empty like all of them here, keeps the namespace.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowInInspectorAttribute : Attribute
    {
    }
}
