// Stand-in for the GIF recording plugin (SA.GIF, SA.Common.Models), a renderer's capture: nothing is
// captured or encoded. The recorder counts the frames it would keep, Save reports pre-processing,
// progress from 0 to 1 and the file's path, and a share calls back at once, failed while offline.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace SA.Common.Models
{
	public class Result
	{
		public bool IsSucceeded { get; }
		public Result(bool isSucceeded) { IsSucceeded = isSucceeded; }
	}
}

namespace SA.GIF
{
	public class Recorder
	{
		int fps = 20, maxFrames = 30, recordStart = -1;
		public int FrameCount { get; private set; }
		public event Action OnPreProcessingDone;
		public event Action<int, float> OnFileSaveProgress;
		public event Action<int, string> OnFileSaved;

		public Recorder(Camera camera) { }

		public void Setup(bool autoAspect, int width, int height, int fps, float bufferSize, int repeat, int quality)
		{
			this.fps = fps;
			maxFrames = (int)(fps * bufferSize);
		}

		public void Record() { if (recordStart < 0) recordStart = Time.frameCount; }

		// Keeps the last bufferSize seconds at the recorder's own rate.
		public void Stop()
		{
			if (recordStart >= 0) FrameCount = Math.Min(maxFrames, FrameCount + (Time.frameCount - recordStart) * fps / 60);
			recordStart = -1;
		}

		public void FlushMemory()
		{
			recordStart = -1;
			FrameCount = 0;
		}

		public void Save(string fileName, int fps)
		{
			OnPreProcessingDone?.Invoke();
			for (int frame = 0; frame <= FrameCount; frame++) OnFileSaveProgress?.Invoke(0, FrameCount == 0 ? 1 : (float)frame / FrameCount);
			OnFileSaved?.Invoke(0, Path.Combine(Application.persistentDataPath, fileName + ".gif"));
		}
	}

	public class Player
	{
		public Player(Recorder recorder, Image image, int fps) { }
		public void Play() { }
	}

	public static class Share
	{
		public static void Facebook(Recorder recorder, string text, Action<SA.Common.Models.Result> callback) { Post("Facebook", recorder, text, callback); }
		public static void Twitter(Recorder recorder, string text, Action<SA.Common.Models.Result> callback) { Post("Twitter", recorder, text, callback); }

		static void Post(string site, Recorder recorder, string text, Action<SA.Common.Models.Result> callback)
		{
			Debug.Log("Share to " + site + ": " + recorder.FrameCount + " frames, " + text);
			callback(new SA.Common.Models.Result(Application.internetReachability != NetworkReachability.NotReachable));
		}
	}
}
