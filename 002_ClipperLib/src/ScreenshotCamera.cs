/*
 * Exposes a Camera field on an object that Unity requires to carry a Camera component.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ScreenshotCamera : MonoBehaviour
{
    public Camera Camera;
}
