/*
 * Reports debug mode: on when forced by SetDebug, or Unity's debug-build flag when read on the
 * thread that first used this class.
 */
using System.Threading;
using UnityEngine;

public static class DebugModeManager
{
    private static bool _forceDebug;

    public static void SetDebug(bool value) 
    {
        _forceDebug = value;
    }

    private static Thread mainThread = Thread.CurrentThread;

    public static bool isDebugBuild
    {
        get { return _forceDebug || (Thread.CurrentThread == mainThread && Debug.isDebugBuild); }
    }
}
