/*
 * Records video from the injected VideoCamera through NatCorder's Replay API and returns the
 * finished file path to a caller. StartRecording saves the app frame rate, switches to 30 fps and
 * enables the camera, then one frame later runs the caller's callback with recording paused.
 * StopRecording stores the path callback; VideoCallback restores the frame rate and camera, then
 * delivers the path a frame later. Initialize clears leftover .mp4 files from the persistent data
 * folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using NatCorderU.Core;
using NatCorderU.Core.Recorders;
using UnityEngine;
using Zenject;

public class VideoRecorder : IInitializable
{
	[Inject]
	private VideoCamera _screenshotCamera;

	[Inject]
	private GameConfig _gameConfig;

	[Inject]
	private CoroutineManager _coroutineManager;

	private Action<string> _currentCallback;

	private int _currentFrameRate;

	private int _targetFrameRate = 30;

	public void Initialize()
	{
		string folderPath = Application.persistentDataPath;
		// The folder path is read before the task starts so the Unity API is called on the calling
		// thread; a file that fails to delete is logged and skipped.
		Task.Run(delegate
		{
			if (Directory.Exists(folderPath))
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
				FileInfo[] files = directoryInfo.GetFiles("*.mp4");
				foreach (FileInfo fileInfo in files)
				{
					try
					{
						File.Delete(fileInfo.FullName);
					}
					catch (Exception exception)
					{
						DebugManager.LogError(exception);
					}
				}
			}
		});
	}

	public void StartRecording(int[] resolution, bool watermark, Action callback)
	{
		// Saved before the coroutine changes the frame rate, and restored in VideoCallback.
		_currentFrameRate = Application.targetFrameRate;
		_coroutineManager.StartCoroutine(StartRecording(resolution[0], resolution[1], watermark, callback));
	}

	private IEnumerator StartRecording(int width, int height, bool watermark, Action callback)
	{
		// Only StopRecording sets the callback again; if it is still null when the path arrives,
		// the video file is deleted.
		_currentCallback = null;
		_screenshotCamera.SetVideoOrthographicSize(width, height, watermark);
		_screenshotCamera.Camera.enabled = true;
		Application.targetFrameRate = _targetFrameRate;
		Configuration configuration = new Configuration(width, height, _targetFrameRate);
		Replay.StartRecording(_screenshotCamera.Camera, configuration, VideoCallback);
		yield return null;
		Replay.PauseRecording();
		callback();
		Replay.ResumeRecording();
	}

	public void StopRecording(Action<string> callback = null)
	{
		_currentCallback = callback;
		Replay.StopRecording();
	}

	private void VideoCallback(string path)
	{
		Application.targetFrameRate = _currentFrameRate;
		if (_screenshotCamera != null)
		{
			if (_screenshotCamera.Camera != null)
			{
				_screenshotCamera.Camera.enabled = false;
			}
			_screenshotCamera.SetDefaultOrthographicSize();
		}
		if (_coroutineManager != null)
		{
			_coroutineManager.StartCoroutine(InvokeCallbackCoroutine(path));
		}
		else if (_currentCallback != null)
		{
			_currentCallback(path);
			_currentCallback = null;
		}
	}

	private IEnumerator InvokeCallbackCoroutine(string path)
	{
		// Waits one frame before delivering the path. With no stored callback, as when
		// StopRecording was called without one, the file is deleted on a worker thread.
		yield return null;
		
		if (_currentCallback != null)
		{
			_currentCallback(path);
			_currentCallback = null;
		}
		else
		{
			Task.Run(delegate
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			});
		}
	}
}
