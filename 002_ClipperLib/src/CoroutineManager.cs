/*
 * Empty MonoBehaviour component whose Dispose releases nothing.
 */
using System;
using UnityEngine;
using Zenject;

public class CoroutineManager : MonoBehaviour, IDisposable
{
    public void Dispose()
    {
        
    }
}
