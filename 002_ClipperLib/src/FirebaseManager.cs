/*
 * Runs the Firebase dependency check once and reports the outcome through
 * FirebaseInitializeSignal. The static status starts as UnavailableOther, so the first Initialize
 * starts the check. Once the status has changed, any later call fires true without checking again.
 */
using System.Collections;
using Firebase;
using UnityEngine;
using Zenject;

public class FirebaseManager : IInitializable
{
    [Inject] private CoroutineManager _coroutineManager;
    [Inject] private FirebaseInitializeSignal _firebaseInitializeSignal;

    public static bool IsComplete;

    /// <summary>
    /// Static so the check result is shared by every instance.
    /// </summary>
    private static DependencyStatus _dependencyStatus = DependencyStatus.UnavailableOther;

    public void Initialize()
    {
        if (_dependencyStatus == DependencyStatus.UnavailableOther)
        {
            _coroutineManager.StartCoroutine(InitializeCoroutine());
        } else
        {
            _firebaseInitializeSignal.Fire(IsComplete = true);
        }
    }

    private IEnumerator InitializeCoroutine()
    {
        var task = FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(t =>
        {
            _dependencyStatus = t.Result;
            if (_dependencyStatus != DependencyStatus.Available)
            {
                DebugManager.LogError(
                    "Could not resolve all Firebase dependencies: " + _dependencyStatus);
            }
            else
            {
                IsComplete = true;
            }
        });

        // Waits for the continuation task, not only the dependency check, so IsComplete is already
        // set when the signal fires from the coroutine.
        yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

        _firebaseInitializeSignal.Fire(IsComplete);
    }
}
