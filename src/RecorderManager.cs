/*
 * A scene component wraps a GIF recorder that captures a dedicated camera at 256x256, and its
 * static methods act on the instance stored in Awake. DORecord starts capture, and SaveFile or
 * Play stops it and saves at fixedResultFPS. The recorder's events then drive the UI: finished
 * preprocessing shows and plays the preview, save progress updates the loading text, and a saved
 * file sets gifFilePath for native sharing. Facebook and Twitter sharing open the loading block
 * and close it in OnShareComplete.
 */
using UnityEngine;

using DG.Tweening;
using UnityEngine.UI;
using PelteVex;

using SA.Common.Models; // For Result

public class RecorderManager : MonoBehaviour {

	static RecorderManager instance;

	public static bool isRecording = false;

	public const int GifSize = 256;

	[SerializeField] 
	int fixedResultFPS = 24;

	[SerializeField]
	Camera gifCamera;
	[SerializeField]
	Image gifImage;

	[SerializeField]
	Text loadingText;

	SA.GIF.Recorder recorder;
	SA.GIF.Player gifPlayer;

	public static string gifFilePath;

	void Awake(){
		instance = this;
		Init();
	}

	void Init(){
		recorder = new SA.GIF.Recorder(gifCamera);
		recorder.Setup(false, GifSize, GifSize, 20, 1.5f, 0, 15);

		recorder.OnPreProcessingDone += Recorder_OnPreProcessingDone;
		recorder.OnFileSaveProgress += Recorder_OnFileSaveProgress;
		recorder.OnFileSaved += Recorder_OnFileSaved;

		gifPlayer = new SA.GIF.Player(recorder, gifImage, fixedResultFPS);
		// The preview stays hidden until preprocessing finishes and PlayGif shows it.
		instance.gifImage.gameObject.SetActive(false);
	}

	private void Recorder_OnFileSaved(int id, string path)
	{
		gifFilePath = path;
	}

	private void Recorder_OnFileSaveProgress(int id, float progress)
	{
		// Progress arrives as a fraction, for example 0.456, and is shown as "46%".
		loadingText.text = Mathf.Round(progress * 100) + "%";
	}

	private void Recorder_OnPreProcessingDone()
	{
		PlayGif();
	}

	void PlayGif(){
		gifImage.gameObject.SetActive(true);
		// A new player is built on every play, replacing the one made in Init.
		gifPlayer = new SA.GIF.Player(recorder, gifImage, fixedResultFPS);
		gifPlayer.Play();
	}

	public static void DORecord(){
		instance.recorder.Record();
	}

	public static void Stop(){
		instance.recorder.Stop ();
	}

	public static void StopAndFlush(){
		Stop ();
		Flush ();
	}

	public static void Flush(){
		instance.recorder.FlushMemory ();
	}

	public static void CleanGIFManager(){
		StopAndFlush ();
		instance.gifImage.gameObject.SetActive (false);
	}

	public static void SaveFile(){
		Stop ();
		instance.recorder.Save ("LastGamePlayGif", instance.fixedResultFPS);
	}

	public static void Play(){
		SaveFile ();
	}

	public void ShareNative()
	{
		// gifFilePath stays null until a save has finished.
		CM_APIController.Share(gifFilePath, "Close Line", "#CloseLine", CM_APIController.ShareType.GIF);
	}

	public void ShareFacebook()
	{
		UILoadingBlock.OpenLoadingBlock();
		SA.GIF.Share.Facebook(recorder, "#CloseLine", OnShareComplete);
	}

	public void ShareTwitter()
	{
		UILoadingBlock.OpenLoadingBlock();
		SA.GIF.Share.Twitter(recorder, "#CloseLine", OnShareComplete);
	}

	private void OnShareComplete(Result result)
	{
		UILoadingBlock.CloseLoadingBlock();
		if (result.IsSucceeded)
			CM_APIController.ShowToastMessage("Share Succuss");
	}

	/// <summary>
	/// The handlers are detached before frames are freed so the recorder holds no references to
	/// this destroyed component.
	/// </summary>
	void OnDestroy(){
		recorder.OnPreProcessingDone -= Recorder_OnPreProcessingDone;
		recorder.OnFileSaveProgress -= Recorder_OnFileSaveProgress;
		recorder.OnFileSaved -= Recorder_OnFileSaved;

		recorder.FlushMemory ();
	}
}
