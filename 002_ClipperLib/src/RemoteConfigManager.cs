/*
 * Subscribes to FirebaseInitializeSignal between Initialize and Dispose. On a true result it calls
 * SetDefaults and then FetchData. IsComplete is set by GetRemoteConfig, which FetchComplete calls.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Firebase;
using Zenject;

public class RemoteConfigManager : IInitializable, IDisposable
{
    [Inject] private GameConfig _gameConfig;
    [Inject] private CoroutineManager _coroutineManager;
    [Inject] private FirebaseInitializeSignal _firebaseInitializeSignal;

    public bool IsComplete = false;

    public void Initialize()
    {
        _firebaseInitializeSignal.Listen(OnInitializeFirebase);
    }

    public void Dispose()
    {
        // Must remove the same handler that Initialize added, or the signal would keep calling
        // this instance after disposal.
        _firebaseInitializeSignal.Unlisten(OnInitializeFirebase);
    }

    private void OnInitializeFirebase(bool result)
    {
        // A false result, from a failed dependency check, skips both steps.
        if (result)
        {
            SetDefaults();
            FetchData();
        }
    }

    public void FetchData()
    {
    }

    private void FetchComplete(Task fetchTask)
    {
        GetRemoteConfig();
    }

    public void SetDefaults()
    {
    }

    private void GetRemoteConfig()
    {
        IsComplete = true;
    }
}
