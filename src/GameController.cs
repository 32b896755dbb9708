/*
 * Drives the app's top-level flow. Start initialises ads, purchases, analytics, skins, UI and two
 * FMOD events, then runs a coroutine that loops forever through menu, gameplay and game-over
 * screens. It also sizes the main camera and canvas around a bottom banner ad. Toggles for mute
 * and notifications store their state in GameDataManager and swap button sprites to match. The
 * static members work through `instance`, which is only set once Start has run.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LitJson;
using PelteVex;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so SetMute, ReloadGame and ReAwakeApplicationState throw a
    /// NullReferenceException if they are called before that.
    /// </summary>
    public static GameController instance = null;

    [SerializeField]
    private GamePlayManager _gamePlayManager;
    [SerializeField]
    private SkinManager _skinManager;
    /// <summary>
    /// Static copy of the serialized SkinManager, filled in Init so other code can reach it through
    /// the skinManager property.
    /// </summary>
    private static SkinManager _SkinManager;

    [SerializeField]
    [FMODUnity.EventRef]
    private string _musicKey;

    [SerializeField]
    private Camera gifCamera;

    private FMOD.Studio.EventInstance _musicEvent;
    private FMOD.Studio.ParameterInstance _musicParam;


    /// <summary>
    /// Cast to int and written to the music event's state parameter, so MENU is 0 and
    /// GAMEOVER_COUNT_DOWN is 4.
    /// </summary>
    public enum MusicState
    {
        MENU,
        SKIN_VIEWER,
        CREDITS,
        GAME,
        GAMEOVER_COUNT_DOWN
    }

    private Camera _mainCam;
    [SerializeField] private Camera blackCam;

    /// <summary>
    /// Set only on the non-VIP path, so a VIP player goes through the VIP branch again on every
    /// loop of the state machine.
    /// </summary>
    private bool isAdjustYet;

    public static SkinManager skinManager
    {
        get
        {
            return _SkinManager;
        }
    }

    private const float default_ratio = 9.0f / 16.0f;

    [SerializeField] private RectTransform canvas;

    public static DateTime openAppTime;

    [SerializeField] private string _eventParamKey = "State";
    [SerializeField] private string _muteParamKey = "MusicLevel";

    public static void ReAwakeApplicationState()
    {
        // Starts another state machine coroutine on the instance, beginning again at the menu.
        instance.StartCoroutine(instance.ApplicationStateMachine());
    }

    public static int currentSkin = 99999;

    void Start()
    {
        Application.targetFrameRate = 60;
        instance = this;
        Init();
        _gamePlayManager.InitAwake();
        StartCoroutine(ApplicationStateMachine());
        AdjustGifCamera();
        SwitchMuteButton();
        // Calling the toggle twice leaves IsAudioMute where it was, but it still writes the mute
        // parameter and the button sprites through SwitchMuteButton's mapping.
        SwitchMuteButton();
    }

    private bool playButtonClicked = false;

    Camera mainCam
    {
        get
        {
            // Looks up Camera.main once and keeps the result; a destroyed camera compares equal to
            // null in Unity, so the lookup runs again.
            if (_mainCam == null)
            {
                _mainCam = Camera.main;
            }
            return _mainCam;
        }
    }

    public void AdjustCameraBannerSize()
    {
        if (isAdjustYet)
        {
            return;
        }

        Rect camRect = mainCam.rect;

        if (GameDataManager.isVIP)
        {
            camRect.height = 1.0f;
            camRect.y = 0;
            mainCam.rect = camRect;
            blackCam.rect = new Rect(0, 0, 0, 0);
            return;
        }

        // Example: with a 150 px banner on a 1080x1920 screen, bannerRatio is 0.078125. The main
        // camera then covers the top 0.921875 of the screen, and blackCam fills the strip below
        // it.
        int bannerHeight = AdFactory.Instance.GetBannerHeight();
        float bannerRatio = (float)bannerHeight / Screen.height;

        camRect.height = 1f - bannerRatio;
        camRect.y = bannerRatio;
        mainCam.rect = camRect;
        blackCam.rect = new Rect(0, 0, 1, bannerRatio);

        // Widens the canvas to match the shorter viewport. In the example, 1080 / (1920 *
        // 0.921875) is about 0.61, and that is multiplied by the canvas height to give its width.
        float ratio = Screen.width / (Screen.height * (camRect.height));
        canvas.sizeDelta = new Vector2(canvas.sizeDelta.y * ratio, canvas.sizeDelta.y);
        AdFactory.Instance.ShowBannerAd();
        isAdjustYet = true;
    }

    private void AdjustGifCamera()
    {
        float ratio = Screen.width / (Screen.height * (mainCam.rect.height));
        // The gif camera's width is GifSize as a fraction of the main camera's pixel width,
        // clamped to 0..1. Its height is that width times the screen aspect ratio.
        float width = Mathf.Clamp(((float)RecorderManager.GifSize / Camera.main.pixelWidth), 0.0f,1.0f);
        float aspect = (float)Screen.width / Screen.height;
        gifCamera.rect = new Rect(0, 0, width, (aspect * width));
        canvas.sizeDelta = new Vector2(canvas.sizeDelta.y * ratio, canvas.sizeDelta.y);
    }

    void LoadCloudData()
    {
    }

    void LoadCloudDataComplete(byte[] data)
    {
        // An empty payload means there is no cloud save, so local data is kept.
        if (data.Length == 0)
            return;

        PlayerDataSnapshot cloudData = PlayerDataSnapshot.GetPlayerSnapshotFromByteArray(data);

        // The two saves only need reconciling when the last-save stamps differ. The save with the
        // longer total play time wins: the cloud copy overwrites PlayerPrefs and reloads the
        // scene, or else the local data is uploaded.
        if (cloudData.GetData("LastSaveDate") != GameDataManager.LastSaveDate.ToString())
        {
            TimeSpan cloudDataDuration = TimeSpan.Parse(cloudData.GetData("TotalPlayDuration"));
            if (cloudDataDuration.TotalSeconds > GameDataManager.Total_Play_Duration.TotalSeconds)
            {
                PlayerDataSnapshot.SetPlayerprefToSnapShot(cloudData);
                ReloadGame();
            }
            else
            {
                GameDataManager.SaveToCloud();
            }
        }
    }

    public void SetMusicState(int state)
    {
        _musicParam.setValue(state);
    }

    public void SetMusicState(MusicState state)
    {
        SetMusicState((int)state);
    }

    private void Init()
    {
        openAppTime = DateTime.Now;
        AdFactory.Instance.InitFactory(AdFactory.AdProvider.AdMob, "ca-app-pub-0000000000000000~0000000000", "ca-app-pub-0000000000000000/0000000001", "ca-app-pub-0000000000000000/0000000002", "ca-app-pub-0000000000000000/0000000003");
        IAPController.InitializePurchasing();
        AnalyticsManager.Init();
        CM_LocalNotificationController.smallIcon = "ic_stat_closeline_default";
        _gamePlayManager.SetGameObjectFolderActive(false);
        _SkinManager = _skinManager;
        _skinManager.Init();
        UIManager.instance.InitAllUIPanelController();

        // Each event's parameter handle is fetched before it is used. The mute parameter is set
        // before its event starts, so playback begins at the saved level.
        _musicEvent = FMODUnity.RuntimeManager.CreateInstance(_musicKey);
        _musicEvent.getParameter(_eventParamKey, out _musicParam);

        //mute
        _muteEvent = FMODUnity.RuntimeManager.CreateInstance(_muteKey);
        _muteEvent.getParameter(_muteParamKey, out _muteParam);
        _muteParam.setValue(GameDataManager.IsAudioMute ? 0 : 1);

        _muteEvent.start();
        _musicEvent.start();
        _gamePlayManager.InitSFX();

        GameOverUIPanel.lastRateUsTime = DateTime.Now;

        SetMuteButtonView();
        SetNotificationButtonView();

        // While the tutorial is showing, the banner layout is put off. The state machine checks
        // again on each loop.
        if (!GameDataManager.isShowTutorial)
        {
            AdjustCameraBannerSize();
        }
    }

    IEnumerator ApplicationStateMachine()
    {
        UIManager.SwitchUITo("Menu");
        // Never ends. Each pass waits for the play button, runs gameplay to completion, then shows
        // game over and ticks down the rate-us cooldown.
        while (true)
        {
            if (!GameDataManager.isShowTutorial)
            {
                AdjustCameraBannerSize();
            }

            yield return StartCoroutine(MenuUI());
            UIManager.SwitchUITo("Game");
            // Marks the skin selected at play time as used before the gameplay coroutine starts.
            GameDataManager.SetSkinIsUsed(GameDataManager.GetLastSkinID());

            yield return StartCoroutine(GamePlay());

            UIManager.SwitchUITo("GameOver");
            RateUsPanel.SubstractCD();
        }
    }

    IEnumerator MenuUI()
    {
        playButtonClicked = false;

        // Polls once per frame. OnPlayButton, wired to the UI, ends the wait.
        while (!playButtonClicked)
        {
            yield return null;
        }
    }

    public void OnPlayButton()
    {
        playButtonClicked = true;
    }

    IEnumerator GamePlay()
    {
        yield return _gamePlayManager.StartGame();

        yield break;
    }

    public static void ReRenderCanvas()
    {
        Canvas.ForceUpdateCanvases();
    }

    #region  mute
    [SerializeField] private Image[] sfxImage;
    [SerializeField] private Sprite muteSprite;
    [SerializeField] private Sprite notMuteSprite;

    [FMODUnity.EventRef]
    [SerializeField]
    private string _muteKey;
    private FMOD.Studio.EventInstance _muteEvent;
    private FMOD.Studio.ParameterInstance _muteParam;

    public void SwitchMuteButton()
    {

        GameDataManager.IsAudioMute = !GameDataManager.IsAudioMute;
        SetMuteButtonView();
        // SetMute uses the same mapping as this line.
        _muteParam.setValue(!GameDataManager.IsAudioMute ? 0 : 1);
    }

    public static void SetMute(bool isMute)
    {
        instance._muteParam.setValue(!isMute ? 0 : 1);
    }

    private void SetMuteButtonView()
    {
        for (int i = 0; i < sfxImage.Length; i++)
        {
            sfxImage[i].sprite = (!GameDataManager.IsAudioMute) ? notMuteSprite : muteSprite;
        }
    }
    #endregion
    #region  notification
    [SerializeField] private Image notificationImage;
    [SerializeField] private Sprite notificationOnSprite;
    [SerializeField] private Sprite notificationOffSprite;

    public void SwitchNotificationButton()
    {
        GameDataManager.IsNotificationOn = !GameDataManager.IsNotificationOn;
        // Turning notifications off also clears the local notifications that were already
        // scheduled.
        if (!GameDataManager.IsNotificationOn)
            NotificationManager.ClearLocalNotification();
        SetNotificationButtonView();
    }
    private void SetNotificationButtonView()
    {
        if (GameDataManager.IsNotificationOn)
        {
            notificationImage.sprite = notificationOnSprite;
        }
        else
        {
            notificationImage.sprite = notificationOffSprite;
        }
    }
    #endregion

    #region PlayerPrefsDebugerFunction

    const string PP_isCleared = "nodata";

    private bool IsClearData
    {
        get
        {
            // Reads as true when the key has never been stored.
            return GameDataBridge.GetBool(PP_isCleared, true);
        }
        set
        {
            GameDataBridge.SetBool(PP_isCleared, value);
        }
    }
    public void SwitchDelete()
    {
        // Alternates on each call. When the flag is set, it is cleared and 9999999 currency is
        // granted. Otherwise all saved data and the purchase transaction log are wiped, which
        // resets the flag to true. Both paths reload the scene.
        if (IsClearData)
        {
            IsClearData = false;
            GameDataManager.AddCurrency(9999999);
        }
        else
        {
            GameDataBridge.DeleteAll();
            UnityPurchasing.ClearTransactionLog();
        }
        ReloadGame();
    }

    void StopMusic()
    {
        _musicEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        _musicEvent.release();
        _muteEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        _muteEvent.release();
    }
    public static void ReloadGame()
    {
        // Stop and release the music and mute events first so the current instances do not keep
        // playing over the reloaded scene.
        instance.StopMusic();
        // Scene index 0 is the first scene in the build settings.
        SceneManager.LoadScene(0);
    }

    #endregion
}
