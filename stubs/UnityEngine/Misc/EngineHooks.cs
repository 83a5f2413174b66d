// Part of the engine stand-in (UnityEngine): clears this folder's static state when Player.Reset runs.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class MiscEngineHooks
    {
        [ModuleInitializer]
        internal static void Init()
        {
            Player.Resetting += () =>
            {
                Input.Reset();
                PlayerPrefs.ResetCache();
                RenderTexture.active = null;
            };
        }
    }
}
