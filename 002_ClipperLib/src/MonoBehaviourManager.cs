/*
 * Keeps one persistent object that turns scene loads into a UnityEvent for listeners. The first
 * Initialize, whether from injection or from first access to Instance, owns it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;

public class MonoBehaviourManager : MonoBehaviour, IInitializable
{
    public static bool IsApplicationQuit = false;

    private static MonoBehaviourManager                 _instance;

    public UnityEvent                       OnSceneLoadedSignal     = new UnityEvent();

    public static MonoBehaviourManager Instance {
        get {
            // With no initialized instance, the first access creates one and initializes it, so it
            // is stored in _instance and subscribed to scene loads.
            if (_instance == null)
            {
                new GameObject(typeof(MonoBehaviourManager).ToString(), typeof(MonoBehaviourManager)).GetComponent<MonoBehaviourManager>().Initialize();
            }
            return _instance;
        }
    }

    public void Initialize()
    {
        // Only the first instance subscribes to scene loads and survives scene changes; any later
        // instance never raises the signal.
        if (_instance == null)
        {
            _instance = this;
            SceneManager.sceneLoaded += OnSceneLoaded;
            DontDestroyOnLoad(gameObject);
        }
    }

    void OnApplicationQuit()
    {
        IsApplicationQuit = true;
        // Unsubscribes before destroying, so the static scene event keeps no handler on a
        // destroyed object.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        Destroy(gameObject);
    }
    
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        OnSceneLoadedSignal.Invoke();
    }
}
