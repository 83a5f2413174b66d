/*
 * Sets the capture camera's orthographic size from a serialized value at Start, and resizes its
 * pixel rect and toggles a watermark canvas for each recording.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class VideoCamera : MonoBehaviour
{
	public Camera Camera;

	[SerializeField]
	private Canvas _watermarkCanvas;

	[SerializeField]
	private float _videoOrthographicSize = 13f;

	public void SetVideoOrthographicSize(int width, int height, bool watermark)
	{
		_watermarkCanvas.gameObject.SetActive(watermark);
		Camera.pixelRect = new Rect(0f, 0f, width, height);
	}

	public void SetDefaultOrthographicSize()
	{
		_watermarkCanvas.gameObject.SetActive(false);
	}

	private void Start()
	{
		Camera.orthographicSize = _videoOrthographicSize;
	}
}
