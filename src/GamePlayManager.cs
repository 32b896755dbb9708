/*
 * Runs one play session of a line-length puzzle: each round it picks a shape, draws its outline
 * and an end tolerance segment, lets the player hold the mouse button to grow a vertical line,
 * then bends that line along the outline and scores how close its length came to the target.
 * GamePlayState drives the session, looping CreatePuzzle, camera pans, InputDetect, CheckResult
 * and ResultUI while isGaming stays true, and after a miss it may offer one revive through the
 * continue panel and a rewarded ad. The steps share fields such as puzzleLineLength, maxLength,
 * inputDuration, combo and gameCurrencyEarns, so CreatePuzzle must run before input is read and
 * scored. InitAwake and InitSFX must be called before StartGame, because they cache the camera,
 * the UI rest positions, the shape assets and the FMOD instances. When the session ends, the
 * earned stars and the score go to GameDataManager and an analytics event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using DG.Tweening;
using System;
using System.Linq;

public partial class GamePlayManager : UIPanelController
{
    [SerializeField] private GameObject gameObjectsFolder;
    [SerializeField] private Transform gameCanvasUI;

    [SerializeField] private LineRenderer playerLine;
    [SerializeField] private LineRenderer puzzleLine;
    [SerializeField] private LineRenderer okLine;
    [SerializeField] private LineRenderer playerLastLine;

    [SerializeField] private UIJuicyText scoreText;
    /// <summary>
    /// Rest anchored positions captured in InitAwake; RecenterAllGamePlayUIPos tweens the texts to
    /// these plus deltaShiftUp or deltaShiftDown, and the suck animations in ResultUI fly the text
    /// toward them.
    /// </summary>
    private Vector2 scoreTextPos;
    [SerializeField] private UIJuicyText addText;
    private Vector2 addTextPos;
    [SerializeField] private UIJuicyText comboText;
    private Vector2 comboTextPos;
    [SerializeField] private UIJuicyText addCurrencyText;

    /// <summary>
    /// StarGrowUI and the suck loop in ResultUI index these from 0 to ratePoint-1, so a perfect
    /// rating worth 5 needs at least five entries.
    /// </summary>
    [SerializeField] private UISimpleAnimator[] stars;
    /// <summary>
    /// Rest anchored position of each star, matched by index with stars and filled in InitAwake.
    /// </summary>
    private Vector2[] starsPos;

    [SerializeField] private GameObject adHintObj;

    [SerializeField] string _starParamKey = "Level";
    [SerializeField, FMODUnity.EventRef] string _starKey;
    /// <summary>
    /// Created once in InitSFX and restarted for each star; PlayStarSFX sets the parameter to the
    /// star's position in the row.
    /// </summary>
    FMOD.Studio.EventInstance _starEvent;
    FMOD.Studio.ParameterInstance _starParam;

    [SerializeField, FMODUnity.EventRef] string _stretchKey;
    FMOD.Studio.EventInstance _stretchEvent;
    [SerializeField, FMODUnity.EventRef] string _gameStartKey;

    [SerializeField] string _textPitchKey = "Pitch";
    [SerializeField, FMODUnity.EventRef] string _textKey;
    [SerializeField, FMODUnity.EventRef] string _cameraKey;
    FMOD.Studio.EventInstance _textEvent;
    FMOD.Studio.ParameterInstance _textPitchParam;

    /// <summary>
    /// Gets every shape GetLevelShape returns, including re-picks made by its recursion; only
    /// InitAwake clears it.
    /// </summary>
    private List<Shape> appearedShapesInGame = new List<Shape>();

    #region Constant

    private static float Sqrt2 = Mathf.Sqrt(2);

    #endregion Constant

    #region InGame
    /// <summary>
    /// Static so other code can read it after the session; set in ResultUI the first time the score
    /// passes the stored top score, reset in InitGamePlay, and read by GameOverUIAnimation to swap
    /// the miss text for the record text.
    /// </summary>
    public static bool isTopScore;

    /// <summary>
    /// Cleared by GameOver, by a failed continue ad and by OnBackToHome; a successful revive sets
    /// it back to true so the same puzzle is retried.
    /// </summary>
    private bool isGaming;
    private int gameScore;
    /// <summary>
    /// Counts consecutive perfect, excellent and good rounds; an ok round resets it to 0, and from
    /// 2 on the round's points are doubled.
    /// </summary>
    private int combo;

    /// <summary>
    /// Camera orthographic size, half the visible height in world units; GenerateShapeLength scales
    /// it into maxLength and minLength for every puzzle.
    /// </summary>
    private float rawSquareL;
    private float maxLength;
    private float minLength;

    /// <summary>
    /// Total path length of the current target after scaling; the player's line is compared with
    /// it.
    /// </summary>
    private float puzzleLineLength;
    private Vector3[] puzzleLineVertices;

    /// <summary>
    /// Seconds the button has been held in the current attempt; reset to 0 before each attempt and
    /// overwritten by the snap in CheckResult.
    /// </summary>
    private float inputDuration;
    private const float inputDurationMax = 2f;
    /// <summary>
    /// Grows linearly with hold time: after 1 s it is maxLength/2 and after 2 s it reaches
    /// maxLength, which also ends MouseInput.
    /// </summary>
    private float inputLength { get { return maxLength * inputDuration / inputDurationMax; } }

    #endregion InGame

    #region Difficulty

    [SerializeField] private AnimationCurve difficultyCurve;
    /// <summary>
    /// Tolerances as fractions of the target length, each half the next: okRange =
    /// difficultyRatio/2, goodRange = okRange/2, perfectRange = okRange/4. With a curve value of
    /// 0.4 this gives ok 0.2, good 0.1 and excellent 0.05.
    /// </summary>
    private float perfectRange { get { return goodRange / 2; } }
    private float goodRange { get { return okRange / 2; } }
    private float okRange { get { return (difficultyRatio / 2); } }

    private int gameCurrencyEarns;

    /// <summary>
    /// Maps stars earned this session onto difficultyCurve: 50 stars evaluates the curve at 0.5,
    /// and 100 or more always uses its end.
    /// </summary>
    private float difficultyRatio
    {
        get
        {
            float percentage = Mathf.Clamp01((float)gameCurrencyEarns / 100) ;
            return difficultyCurve.Evaluate(percentage);
        }
    }

    #endregion Difficulty

    #region Camera
    /// <summary>
    /// World-unit offset the camera starts from or ends at when a puzzle slides in or out.
    /// </summary>
    [SerializeField] private float cameraPanDistance = 50;
    [SerializeField] private float cameraPanInDuration = 0.6f;
    [SerializeField] private float cameraPanOutDuration = 0.6f;
    private static Camera mainCam;
    private Vector3 camCenter;

    #endregion Camera

    #region Shape
    [SerializeField, FMODUnity.EventRef] string _shapeInGame = "event:/InGameUI/N_ShapeIn";
    private Shape[] allShapes;

    #endregion Shape

    #region Revive

    /// <summary>
    /// None means no revive has happened in this session, Revived is set after a successful
    /// continue ad and stays for the rest of the session, and GiveUp ends the retry loop.
    /// </summary>
    public enum ReviveState { None, Revived, GiveUp }
    private ReviveState revivedState;

    [SerializeField] private ContinueCheckPanel _continueCheckPanel;
    [SerializeField, FMODUnity.EventRef] string _isContinueSFXKey, _continueSFXKey;

    /// <summary>
    /// Counts finished sessions that qualified for an interstitial; every adsCD_Max-th one shows
    /// NormalAdState and resets the count.
    /// </summary>
    private int adsCD = 0;
    private int adsCD_Max = 4;
    private bool isBlockAds;
    /// <summary>
    /// Polled by ContinueAdState and NormalAdState, and set by their ad callbacks to let those
    /// coroutines finish.
    /// </summary>
    private bool isContinueAdsComplete;
    private bool isNormalAdsComplete;

    #endregion Revive

    #region SFX

    [SerializeField, FMODUnity.EventRef] string bendSfx = "event:/InGameUI/Line Bend";
    [SerializeField, FMODUnity.EventRef] string _shapeIn = "event:/InGameUI/N_ShapeIn";
    [SerializeField, FMODUnity.EventRef] string _shapeOut = "event:/InGameUI/N_ShapeOut";

    #endregion SFX

    private int lastShapeDifficulty;
    private Shape lastShape;

    [SerializeField] private AnimationCurve tailEaseCurve;
    /// <summary>
    /// Consecutive rounds judged super close; from the third one on, every further exact round
    /// registers again with GameDataManager.
    /// </summary>
    private int exactly_in_a_row_count = 0;

    #region Animation
    [FMODUnity.EventRef, SerializeField] string comboSfx;

    [SerializeField] private UIJuicyText newRecordText;
    [SerializeField] private ParticleSystem newRecordShineParticles;
    [SerializeField] private ParticleSystem exactlyParticles;

    [FMODUnity.EventRef, SerializeField] private string gameOverKey;
    [SerializeField] private UISimpleAnimator gameOverAnimation;
    [SerializeField] private UIJuicyText noGameOverText;

    [SerializeField] private ParticleSystem newRecordVfx;

    [SerializeField] private AnimationCurve shapeInCurve, shapeOutCurve;
    [SerializeField] private float roundRotateSpeed = 0.5f;

    /// <summary>
    /// Raised by PlayTextSound up to 3 and reset to 1 by ResetTextLevel at the start of each
    /// ResultUI.
    /// </summary>
    private int textLevel = 1;

    /// <summary>
    /// One instance reused for every star delay so no new wait object is allocated per star.
    /// </summary>
    private WaitForSeconds starGrowWait = new WaitForSeconds(0.15f);

    #endregion Animation

    #region Tutorial
    private bool isWatchingTutorial = false;
    [SerializeField] private UISimpleAnimator tutorialAnimation;
    #endregion Tutorial

    #region Options

    [SerializeField] private bool isShowingOptionPanel = false;
    [SerializeField] private UISimpleAnimator optionPanel;

    #endregion Options

    /// <summary>
    /// Must run before the first session: it caches what later steps read without further checks.
    /// </summary>
    public void InitAwake()
    {
        mainCam = Camera.main;

        // Lengths are derived from the view height, so the shapes keep the same share of the
        // screen at any resolution.
        rawSquareL = mainCam.orthographicSize;
        starsPos = new Vector2[stars.Length];
        for (int i = 0; i < stars.Length; i++)
        {
            starsPos[i] = stars[i].rectTransform.anchoredPosition;
        }

        addTextPos = addText.rectTransform.anchoredPosition;
        comboTextPos = comboText.rectTransform.anchoredPosition;
        scoreTextPos = scoreText.rectTransform.anchoredPosition;

        // Loads every Shape asset from every Resources folder; GetLevelShape filters this pool by
        // score each round.
        allShapes = Resources.LoadAll<Shape>(string.Empty);

        Debug.Log($"Shape Type Count: {allShapes.Length}");
        appearedShapesInGame.Clear();
    }

    /// <summary>
    /// Each instance is created once and restarted for each use; _stretchEvent is started and
    /// stopped by MouseInput.
    /// </summary>
    public void InitSFX()
    {
        _starEvent = FMODUnity.RuntimeManager.CreateInstance(_starKey);
        _starEvent.getParameter(_starParamKey, out _starParam);

        _stretchEvent = FMODUnity.RuntimeManager.CreateInstance(_stretchKey);

        _textEvent = FMODUnity.RuntimeManager.CreateInstance(_textKey);
        _textEvent.getParameter(_textPitchKey, out _textPitchParam);
    }

    public void SetGameObjectFolderActive(bool isActive)
    {
        gameObjectsFolder.SetActive(isActive);
    }

    public override void OnBeforeOpenUI()
    {
        GameController.instance.SetMusicState(GameController.MusicState.GAME);
        addCurrencyText.SetTextInstant($"0");
        comboText.SetTextColor(SkinManager.CurrentSkin.comboColor);
    }

    public override void OnBeforeCloseUI()
    {
        if (isShowingOptionPanel)
            OnCloseOptionPanel();
    }

    /// <summary>
    /// Resets per-session state at the start of GamePlayState so score, combo, revive state and the
    /// shape history of an earlier session do not carry over.
    /// </summary>
    private void InitGamePlay()
    {
        revivedState = ReviveState.None;
        isTopScore = false;
        isGaming = true;

        exactly_in_a_row_count = 0;

        gameCurrencyEarns = 0;
        gameScore = 0;
        combo = 0;
        scoreText.SetTextInstant("0");
        addText.ClearTextInstant();
        comboText.ClearTextInstant();

        // Runs again after CreatePuzzle in every round, when the shifts for the new shape are
        // known.
        RecenterAllGamePlayUIPos();

        tutorialAnimation.gameObject.SetActive(false);
        adHintObj.SetActive(false);
        newRecordText.gameObject.SetActive(false);

        isBlockAds = false;

        // Clearing the group history makes every eligible shape group fresh for GetLevelShape
        // again.
        playedGroupKey.Clear();
        playedShapeName.Clear();
    }

    /// <summary>
    /// Kept so OnBackToHome can stop the running session.
    /// </summary>
    private Coroutine gamePlayState;

    /// <summary>
    /// Returns the coroutine so a caller can yield on it until the session ends.
    /// </summary>
    public Coroutine StartGame()
    {
        return gamePlayState = StartCoroutine(GamePlayState());
    }

    public void SetReviveState(ReviveState state)
    {
        revivedState = state;
    }

    /// <summary>
    /// The outer loop handles one puzzle per pass; the inner do-while retries the same puzzle after
    /// a revive and exits either on success through break or when revivedState is GiveUp.
    /// </summary>
    private IEnumerator GamePlayState()
    {
        bool firstPuzzle = true;

        InitGamePlay();

        SetGameObjectFolderActive(true);
        FMODUnity.RuntimeManager.PlayOneShot(_gameStartKey);

        // Clearing the copy of the last attempt keeps the previous round's bent line from showing
        // on the new shape.
        playerLastLine.positionCount = 0;
        while (isGaming)
        {
            playerLastLine.positionCount = 0;

            PlayerInputLineView(0.25f);
            CreatePuzzle();
            RecenterAllGamePlayUIPos();

            // The first puzzle drops in from above, and later ones slide in sideways.
            if (!firstPuzzle)
                yield return StartCoroutine(PuzzlePanInCamera());
            else
            {
                yield return StartCoroutine(GamePanInCamera());
                // A player with no stored top score gets the tutorial; it runs alongside, and
                // MouseInput ignores presses until it is closed.
                if (GameDataManager.TopScore <= 0)
                    OnPlayTutorial();
            }

            firstPuzzle = false;
            do
            {
                inputDuration = 0;
                PlayerInputLineView(0.25f);
                yield return StartCoroutine(InputDetect());

                // The straight line is copied before CheckResult, because ResultLineViewAnimation
                // rewrites playerLine into the bent shape.
                playerLastLine.positionCount = playerLine.positionCount;
                for (int i = 0; i < playerLastLine.positionCount; i++)
                {
                    playerLastLine.SetPosition(i, playerLine.GetPosition(i));
                }

                yield return StartCoroutine(CheckResult());

                // Success: the recording is flushed, the round is counted and the shape pans out,
                // and break hands control to the outer loop for a new puzzle.
                if (isGaming == true)
                {
                    RecorderManager.StopAndFlush();
                    GameDataManager.IncreasePlayRound();
                    yield return StartCoroutine(PuzzlePanOutCamera());
                    break;
                }
                else
                {
                    yield return StartCoroutine(GameOverUIAnimation());

                    RecorderManager.Stop();

                    // Offers a continue only if no revive happened yet in this session, the score
                    // is at least 10, the device is online and the tutorial flag is off; otherwise
                    // the session is given up at once.
                    if (revivedState == ReviveState.None && gameScore >= 10 && Application.internetReachability != NetworkReachability.NotReachable
                        && !GameDataManager.isShowTutorial)
                    {
                        FMODUnity.RuntimeManager.PlayOneShot(_isContinueSFXKey);
                        yield return _continueCheckPanel.OpenContinueCheckPanel();
                    }
                    else
                        revivedState = ReviveState.GiveUp;

                    if (revivedState == ReviveState.GiveUp)
                    {
                        RecorderManager.Play();
                    }
                    else
                    {
                        // Reached when the panel did not set GiveUp; the ad result then decides
                        // between Revived and GiveUp through OnContinueAdComplete.
                        yield return StartCoroutine(ContinueAdState());

                        // A revive restores the game music, blocks the interstitial for this
                        // session and sets isGaming so the inner loop retries the same puzzle.
                        if (revivedState == ReviveState.Revived)
                        {
                            GameController.instance.SetMusicState(GameController.MusicState.GAME);
                            FMODUnity.RuntimeManager.PlayOneShot(_continueSFXKey);
                            isBlockAds = true;
                            isGaming = true;
                            GameDataManager.RegistEverRevived();

                            RecorderManager.Flush();
                        }
                        else
                        {
                            RecorderManager.Play();
                        }
                    }
                }
            }
            while (revivedState != ReviveState.GiveUp);
        }

        // At session end an interstitial can show only when the device is online, no revive
        // happened and the tutorial flag is off; only every fourth such session shows it.
        if (Application.internetReachability != NetworkReachability.NotReachable && !isBlockAds
            && !GameDataManager.isShowTutorial)
        {
            adsCD++;
            if (adsCD >= adsCD_Max)
            {
                adsCD = 0;
                yield return StartCoroutine(NormalAdState());
            }
        }

        FMODUnity.RuntimeManager.PlayOneShot(_cameraKey);
        // Saving happens after the ads, so it only takes place when the coroutine runs to the end.
        RegistGameData(gameCurrencyEarns, gameScore);
        SetGameObjectFolderActive(false);
    }

    /// <summary>
    /// Mutes audio and shows the loading block while the rewarded ad runs; VIP players skip the ad
    /// and count as a success at once. It then polls the flag set by OnContinueAdComplete and
    /// restores the user's own mute setting.
    /// </summary>
    private IEnumerator ContinueAdState()
    {
        GameController.SetMute(true);
        UILoadingBlock.OpenLoadingBlock();
        isContinueAdsComplete = false;
        if (!GameDataManager.isVIP)
        {
            yield return AdFactory.Instance.ShowRewardedAds(OnContinueAdComplete, string.Empty);
        }
        else
            OnContinueAdComplete(AdFactory.RewardResult.Success);

        while (!isContinueAdsComplete)
            yield return null;

        UILoadingBlock.CloseLoadingBlock();
        GameController.SetMute(GameDataManager.IsAudioMute);
    }

    /// <summary>
    /// Same pattern as ContinueAdState for the interstitial, but the ad result is ignored and only
    /// the completion flag matters.
    /// </summary>
    private IEnumerator NormalAdState()
    {
        UILoadingBlock.OpenLoadingBlock();
        isNormalAdsComplete = false;
        GameController.SetMute(true);
        AdFactory.Instance.ShowInterstitialAds(OnNormalAdComplete);
        while (!isNormalAdsComplete)
            yield return null;

        UILoadingBlock.CloseLoadingBlock();
        GameController.SetMute(GameDataManager.IsAudioMute);
    }

    /// <summary>
    /// Success revives the player; any other result ends the game and sets GiveUp so the retry loop
    /// exits.
    /// </summary>
    private void OnContinueAdComplete(AdFactory.RewardResult result)
    {
        if (result == AdFactory.RewardResult.Success)
            SetReviveState(ReviveState.Revived);
        else
        {
            isGaming = false;
            SetReviveState(ReviveState.GiveUp);
        }

        isContinueAdsComplete = true;
    }

    private void OnNormalAdComplete(AdFactory.RewardResult result)
    {
        isNormalAdsComplete = true;
    }

    /// <summary>
    /// Sessions with a score over 10000, or when the previous game's stored star count is over
    /// 10000, are dropped whole: nothing is saved or sent. The analytics event then reads back the
    /// values just stored.
    /// </summary>
    private void RegistGameData(int gameTotalCurrencyEarns, int gameScore)
    {
        if (gameScore > 10000 || GameDataManager.LastGameCurrencyEarns > 10000)
            return;

        GameDataManager.SetLastGameCurrencyEarns(gameTotalCurrencyEarns);
        GameDataManager.AddCurrency(gameTotalCurrencyEarns);

        GameDataManager.SetLastGameScore(gameScore);
        GameDataManager.SetTopScore(gameScore);
        GameDataManager.RegistShapePlayed(lastShape.ToString());
        GameDataManager.IncreasePlayTime();

        string eventName = "GameOver";
        AnalyticsManager.StartNewDataSet(eventName);
        AnalyticsManager.AddIntData(eventName, "Star_Count", GameDataManager.LastGameCurrencyEarns);
        AnalyticsManager.AddIntData(eventName, "Score", GameDataManager.LastGameScore);
        AnalyticsManager.AddStringData(eventName, "Last_Shape", lastShape.ToString());
        AnalyticsManager.AddStringData(eventName, "Used_Skin_ID", SkinViewerPanel.LastAvailableSkinID.ToString());
        AnalyticsManager.Send(eventName);
    }

    private IEnumerator InputDetect()
    {

        yield return StartCoroutine(MouseInput());

    }

    /// <summary>
    /// Waits for a fresh press in the bottom 40% of the screen while no tutorial is showing: on a
    /// 1000-pixel screen a press at y 500 is ignored. The line then grows each frame while the
    /// button is held, until release or until inputLength reaches maxLength after 2 s.
    /// </summary>
    private IEnumerator MouseInput()
    {
        while (!Input.GetMouseButtonDown(0) || Input.mousePosition.y / Screen.height > 0.4f || isWatchingTutorial)
        {
            yield return null;
        }

        RecorderManager.DORecord();
        _stretchEvent.start();
        while (Input.GetMouseButton(0) && inputLength < maxLength)
        {
            inputDuration += Time.deltaTime;
            PlayerInputLineView(inputLength);
            yield return null;
        }
        _stretchEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    private void GameOver()
    {
        isGaming = false;
    }

    /// <summary>
    /// Draws the player's line straight up from the origin; 0.25 is the short stub shown between
    /// attempts.
    /// </summary>
    private void PlayerInputLineView(float length)
    {
        Vector3[] vertices = new[] { Vector3.zero, Vector3.up * length };

        SetLineView(playerLine, vertices);
    }

    private void SetLineView(LineRenderer line, Vector3[] vertices)
    {
        line.positionCount = vertices.Length;
        line.SetPositions(vertices);
    }

    /// <summary>
    /// Besides returning the length, this sets maxLength and minLength, which also cap the input.
    /// With rawSquareL 100 and range 0.4 to 0.9, min is 40 and max 90, so the midpoint is 65 and
    /// the half spread 25. factor is 0 before any star is earned, giving exactly 65, and 1
    /// afterwards, giving a random length from 40 to 90.
    /// </summary>
    private float GenerateShapeLength(float min, float max)
    {
        maxLength = rawSquareL * max;
        minLength = rawSquareL * min;

        int factor = Mathf.Min(Mathf.CeilToInt((float)gameCurrencyEarns / 15), 1);

        float m0 = 0.5f * (maxLength + minLength);
        float m1 = 0.5f * (maxLength - minLength);
        float dif = m1 * factor;
        float maxDif = m0 + dif;
        float minDif = m0 - dif;
        float shapeL = UnityEngine.Random.Range(minDif, maxDif);

        return shapeL;
    }

    public static Vector3 GetShapeAverageCenter(Vector3[] points)
    {
        float pointsNum = points.Length;
        Vector3 center = Vector3.zero;

        float factor = 1 / pointsNum;
        for (int i = 0; i < points.Length - 1; i++)
        {
            center += points[i] * factor;
        }
        return center;
    }

    /// <summary>
    /// Returns the middle of the axis-aligned bounding box with z = 0: points (0,0) and (4,2) give
    /// (2,1). An empty array leaves the bounds infinite and gives NaN.
    /// </summary>
    public static Vector3 GetShapeRectangleCenter(Vector3[] points)
    {
        float min_X = float.PositiveInfinity,
        max_X = float.NegativeInfinity,
        max_Y = float.NegativeInfinity,
        min_Y = float.PositiveInfinity;

        for (int i = 0; i < points.Length; i++)
        {
            var _p = points[i];
            float _x = _p.x;
            float _y = _p.y;

            min_X = Mathf.Min(min_X, _x);
            min_Y = Mathf.Min(min_Y, _y);
            max_X = Mathf.Max(max_X, _x);
            max_Y = Mathf.Max(max_Y, _y);
        }

        Vector3 center = new Vector3(0.5f * (max_X + min_X), 0.5f * (max_Y + min_Y), 0);
        return center;
    }

    /// <summary>
    /// Vertical extent of the points; a single point gives 0.
    /// </summary>
    private float GetShapeHeight(Vector3[] points)
    {
        float max_Y = float.NegativeInfinity, min_Y = float.PositiveInfinity;
        for (int i = 0; i < points.Length; i++)
        {
            var _p = points[i];
            float _y = _p.y;
            max_Y = Mathf.Max(max_Y, _y);
            min_Y = Mathf.Min(min_Y, _y);
        }

        float height = Mathf.Abs(max_Y - min_Y);

        return height;
    }

    /// <summary>
    /// The order matters: GeneratePuzzleShape sets the lengths, DrawPuzzleShape fills puzzleLine,
    /// DrawOkShape reads puzzleLine to build the end tolerance zone, TrimPuzzleShape cuts
    /// puzzleLine back to where that zone starts, and CloseShape joins the zone to the trimmed
    /// outline.
    /// </summary>
    private void CreatePuzzle()
    {
        puzzleLineVertices = GeneratePuzzleShape();
        // The outline is offset by the average of the two line widths, so the drawn target sits
        // beside the unshifted path that the player's line follows.
        DrawPuzzleShape(puzzleLineVertices, (playerLine.startWidth + puzzleLine.startWidth) / 2);
        DrawOkShape();

        TrimPuzzleShape();
        CloseShape();

        camCenter = GetShapeRectangleCenter(puzzleLineVertices);

        float height = GetShapeHeight(puzzleLineVertices);
        // Shifts the score texts up and the combo text and stars down by half of the shape's
        // height above 20 units: a height of 60 gives topIn 20, deltaShiftUp (0,20) and
        // deltaShiftDown (0,-20).
        float topIn = (height - 20) * 0.5f;
        Vector3 shapeRectCenter = GetShapeRectangleCenter(puzzleLineVertices);
        Vector3 middlePointUp = GetShapeRectangleCenter(puzzleLineVertices);
        Vector3 dirShiftUp = middlePointUp - shapeRectCenter;
        deltaShiftUp = (topIn + dirShiftUp.y) * Vector2.up;
        deltaShiftDown = (topIn - dirShiftUp.y) * Vector2.down;
    }

    /// <summary>
    /// Runs after TrimPuzzleShape, so it reads the trimmed outline: puzzleLine point 1 is put in
    /// front of the tolerance line and its second-to-last point is added at its end.
    /// </summary>
    private void CloseShape()
    {
        Vector3[] pos = new Vector3[okLine.positionCount];
        okLine.GetPositions(pos);

        List<Vector3> points = new List<Vector3>();
        points.AddRange(pos);
        points.Insert(0, puzzleLine.GetPosition(1));
        points.Add(puzzleLine.GetPosition(puzzleLine.positionCount - 2));

        okLine.positionCount = points.Count;
        okLine.SetPositions(points.ToArray());
    }

    private Vector3[] GeneratePuzzleShape()
    {
        if (gameCurrencyEarns == 0)
            lastShapeDifficulty = 0;

        Vector3[] points = new Vector3[0];

        // GetLevelShape still sees the previous puzzle's shape in lastShape, which it uses to
        // avoid repeating it; the new shape is stored only afterwards.
        Shape shape = GetLevelShape(gameScore);
        lastShape = shape;

        puzzleLineLength = rawSquareL;

        points = shape.points;

        // The length range depends on how compact the shape is, from the ratio of its area to a
        // square's.
        Vector2 scaleRange = GetLineLengthRange(points);
        puzzleLineLength = GenerateShapeLength(scaleRange.x, scaleRange.y);

        float _width = 2;

        puzzleLine.startWidth = _width;
        puzzleLine.endWidth = _width;

        // Normalizing brings the path length to 1, so after scaling the path is exactly
        // puzzleLineLength long, the length the player must match.
        points = ScaleShape(NormalizeShape(points), puzzleLineLength);

        return points;
    }

    /// <summary>
    /// Compares two arrays as sets of equal size, ignoring order: {"a","b"} and {"b","a"} match,
    /// and two empty arrays match.
    /// </summary>
    private bool ArrayElementsEqual(string[] a, string[] b)
    {
        if (a.Length != b.Length)return false;

        bool flag = true;

        for (int i = 0; i < a.Length; i++)
        {
            if (!b.Contains(a[i])) flag = false;
            if(!a.Contains(b[i])) flag = false;
        }

        return flag;
    }

    /// <summary>
    /// Group keys and shape names already used in this session; InitGamePlay clears both.
    /// </summary>
    private List<string> playedGroupKey = new List<string>();
    private List<string> playedShapeName = new List<string>();

    /// <summary>
    /// Shapes qualify when floor(score / 4) reaches their levelStarsThreshold: a score of 9 gives
    /// 2, so thresholds up to 2 qualify. Qualifying shapes are grouped by GetLevelGroup, an
    /// unplayed group is chosen and recorded while one remains, and after that any group. Within
    /// the group, shapes whose names are not in playedShapeName come first.
    /// </summary>
    private Shape GetLevelShape(int score)
    {
        Shape shape=null ;
        List<Shape> totalAvailableShapes = new List<Shape>();

        float levelOffset = Mathf.Floor((float)score  / 4);

        Dictionary<string, List<Shape>> shapeDictionary = new Dictionary<string, List<Shape>>();
        foreach (Shape _shape in allShapes)
        {
            if (levelOffset >= _shape.levelStarsThreshold)
            {
                totalAvailableShapes.Add(_shape);

                string levelGroupKey = _shape.GetLevelGroup();
                if (shapeDictionary.TryGetValue(levelGroupKey, out var value))
                {
                    value.Add(_shape);
                }
                else
                {
                    value = new List<Shape>();
                    value.Add(_shape);
                    shapeDictionary.Add(levelGroupKey, value);
                }
            }
        }

        List<string> keyArray = new List<string>(shapeDictionary.Keys);
        string selectGroupKey;
        // Scores only grow in a session, so groups once eligible stay eligible and the played list
        // stays a subset of the keys; equal sets mean every group has been used, and a newly
        // unlocked group is preferred through Except.
        if (ArrayElementsEqual(keyArray.ToArray(), playedGroupKey.ToArray())) 
        {
            selectGroupKey = keyArray[UnityEngine.Random.Range(0, keyArray.Count)];
        }
        else
        {
            var arr = keyArray.Except(playedGroupKey).ToArray();
            selectGroupKey = arr[UnityEngine.Random.Range(0, arr.Length)];
            playedGroupKey.Add(selectGroupKey);
        }

        shapeDictionary.TryGetValue(selectGroupKey, out var selectedList);

        Shape[] availableShapes = selectedList.Where(m => !playedShapeName.Contains(m.name)).ToArray();
        if (availableShapes.Length == 0)
            shape = selectedList[UnityEngine.Random.Range(0, selectedList.Count)];
        else
            shape = availableShapes[UnityEngine.Random.Range(0, availableShapes.Length)];
        appearedShapesInGame.Add(shape);

        //防止相同shape連在一起
        if (shape == lastShape && keyArray.Count > 1)
        {
            shape = GetLevelShape(score);
        }
        return shape;
    }

    /// <summary>
    /// Scales the passed array in place and returns the same array.
    /// </summary>
    public static Vector3[] ScaleShape(Vector3[] points, float ratio)
    {
        for (int i = 0; i < points.Length; i++)
            points[i] = points[i] * ratio;

        return points;
    }

    /// <summary>
    /// Scales each axis separately; the rebuilt vectors have z = 0.
    /// </summary>
    public static Vector3[] ScaleShape(Vector3[] points, Vector2 scale)
    {
        for (int i = 0; i < points.Length; i++)
            points[i] = new Vector3(points[i].x * scale.x, points[i].y * scale.y);

        return points;
    }

    /// <summary>
    /// Divides every point by the path length, so the new path has length 1: a closed unit square
    /// of length 4 becomes sides of 0.25. A zero-length path gives an infinite ratio.
    /// </summary>
    public static Vector3[] NormalizeShape(Vector3[] points)
    {
        float oriLength = GetShapeLength(points);

        float ratio = 1 / oriLength;

        points = ScaleShape(points, ratio);

        return points;
    }

    /// <summary>
    /// With both shapes normalized to path length 1, the square's sqrt-area is 0.25. A shape with
    /// sqrt-area 0.2 gets factor 1.25, giving a range of 0.5 to 1 (0.9 × 1.25 capped at 1), so less
    /// compact shapes get longer lengths, never over rawSquareL.
    /// </summary>
    private Vector2 GetLineLengthRange(Vector3[] points)
    {
        float squareArea = Mathf.Sqrt(GetArea(NormalizeShape(GenerateSquare())));
        float shapeArea = Mathf.Sqrt(GetArea(NormalizeShape(points)));
        Vector2 square_range = new Vector2(0.4f, 0.9f);

        float rangeFactor = (squareArea / shapeArea);
        Vector2 wRange = new Vector2(Mathf.Min(square_range.x * rangeFactor, 1), Mathf.Min(square_range.y * rangeFactor, 1));

        return wRange;
    }

    /// <summary>
    /// Closed unit square: five points, the last repeating the first, as GetArea needs.
    /// </summary>
    private static Vector3[] GenerateSquare()
    {
        Vector3[] points = new Vector3[5] { Vector3.zero, Vector3.up, Vector3.up + Vector3.right, Vector3.right, Vector3.zero };
        return points;
    }

    /// <summary>
    /// Shoelace sum over consecutive pairs; it gives the enclosed area only when the last point
    /// repeats the first. For the unit square the terms are 0, -0.5, -0.5 and 0, so the result is
    /// 1. The absolute value makes the winding direction irrelevant.
    /// </summary>
    private float GetArea(Vector3[] points)
    {
        float area = 0;
        for (int i = 0; i < points.Length - 1; i++)
        {
            Vector3 p0 = points[i];
            Vector3 p1 = points[i + 1];

            area += (p0.x * p1.y - p0.y * p1.x) * 0.5f;
        }

        return Mathf.Abs(area);
    }

    /// <summary>
    /// Treats the points as a closed loop whose last point repeats the first: vertex 0 takes index
    /// Length-2 as its previous point. Each vertex moves along its corner bisector; the sum of unit
    /// edges has length 2cos(θ/2), so the offset works out to width / sin(θ/2). At a right angle
    /// that is width × √2, which keeps both edges exactly width away from the path.
    /// </summary>
    private void DrawPuzzleShape(Vector3[] oPoints,float width)
    {
        Vector3[] hPoints = new Vector3[oPoints.Length];

        for (int i = 0; i < oPoints.Length - 1; i++)
        {
            int p0 = i != 0 ? i - 1 : oPoints.Length - 2;
            int p2 = i != oPoints.Length - 1 ? i + 1 : 1;

            Vector3 v0 = oPoints[p0] - oPoints[i];
            Vector3 v2 = oPoints[p2] - oPoints[i];
            Vector3 vertex_d = (v0.normalized + v2.normalized);

            float _dot = Vector3.Dot(v0.normalized, v2.normalized);
            float _delta = Mathf.Acos(_dot);

            // The bisector's direction is flipped by the turn sign, so every vertex is moved to
            // the same side of the path.
            if (Mathf.Sign(GetAngleBetweenTwoVector(v0.normalized, v2.normalized)) > 0)
                vertex_d = -vertex_d;

            float halfTheta = _delta / 2;

            Vector3 _vOffset = vertex_d * width / Mathf.Abs(2 * Mathf.Cos(halfTheta) * Mathf.Sin(halfTheta));

            hPoints[i] = oPoints[i] + _vOffset;
        }

        // The last point copies the first so the offset outline stays closed.
        hPoints[hPoints.Length - 1] = hPoints[0];

        puzzleLine.positionCount = hPoints.Length;
        puzzleLine.SetPositions(hPoints);
    }

    /// <summary>
    /// Marks the final okRange share of the outline as the tolerance zone by walking back from the
    /// end, using whole segments while the margin exceeds them and stopping at an interpolated
    /// point. For a total of 200 and okRange 0.1 the margin is 20; if the last segment is 30 long,
    /// the zone ends 20 units back along it. Vertex 0 of okLine is the outline's end.
    /// </summary>
    private void DrawOkShape()
    {
        float total = 0;
        Vector3 dif;
        for (int i = 1; i < puzzleLine.positionCount; i++)
        {
            dif = puzzleLine.GetPosition(i) - puzzleLine.GetPosition(i - 1);
            total += dif.magnitude;
        }

        float margin = total * okRange;
        List<Vector3> okVertices = new List<Vector3>();
        okVertices.Add(puzzleLine.GetPosition(puzzleLine.positionCount - 1) - puzzleLine.startWidth * 0.5f * Vector3.right);
        for (int i = puzzleLine.positionCount - 2; i > 0; i--) 
        {
            dif = puzzleLine.GetPosition(i) - puzzleLine.GetPosition(i + 1);
            float mag = dif.magnitude;
            if (margin > mag)
            {
                okVertices.Add(puzzleLine.GetPosition(i));
                margin -= mag;
            }
            else
            {
                okVertices.Add(puzzleLine.GetPosition(i + 1) + dif.normalized * margin);
                margin = 0;
                break;
            }
        }

        okVertices[0] = puzzleLine.GetPosition(0);
        okLine.positionCount = okVertices.Count;
        okLine.SetPositions(okVertices.ToArray());
        // Texture tiling shrinks as the tolerance grows, so the zone's pattern stretches with its
        // length.
        okLine.material.SetTextureScale("_MainTex", new Vector2(0.6f * (1 - okRange), 1));
        okLine.startWidth = puzzleLine.startWidth;
        okLine.endWidth = puzzleLine.endWidth;
    }

    /// <summary>
    /// Walks puzzleLine back from its end and okLine forward while their corners match, then drops
    /// that shared tail and ends puzzleLine at okLast, where the tolerance zone starts. With a
    /// two-point zone the loop stops at index 1, the count is unchanged, and the last vertex
    /// becomes the zone's start.
    /// </summary>
    private void TrimPuzzleShape()
    {
        int index = 0;
        Vector3 oldLast, okLast;
        do
        {
            index++;
            oldLast = puzzleLine.GetPosition(puzzleLine.positionCount - 1 - index);
            okLast = okLine.GetPosition(index);
        } while (oldLast == okLast&& index < okLine.positionCount - 1);

        puzzleLine.positionCount -= index - 1;
        puzzleLine.SetPosition(puzzleLine.positionCount - 1, okLast);
    }

    /// <summary>
    /// Tweens the texts and stars to their rest positions plus the current shifts over
    /// cameraPanOutDuration, and hides the stars at full scale ready for StarGrowUI.
    /// </summary>
    private void RecenterAllGamePlayUIPos()
    {
        addText.rectTransform.DOAnchorPos(addTextPos+ deltaShiftUp, cameraPanOutDuration).SetEase(Ease.InOutCubic);
        scoreText.rectTransform.DOAnchorPos(scoreTextPos+ deltaShiftUp, cameraPanOutDuration).SetEase(Ease.InOutCubic);
        comboText.rectTransform.DOAnchorPos(comboTextPos+ deltaShiftDown, cameraPanOutDuration).SetEase(Ease.InOutCubic);

        ClearStars();
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].rectTransform.DOAnchorPos(starsPos[i]+ deltaShiftDown, cameraPanOutDuration).SetEase(Ease.InOutCubic);

            stars[i].rectTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Sum of segment lengths; fewer than two points gives 0.
    /// </summary>
    private static float GetShapeLength(Vector3[] points)
    {
        float length = 0;

        for (int i = 1; i < points.Length; i++)
        {
            length += Vector3.Distance(points[i], points[i - 1]);
        }

        return length;
    }

    /// <summary>
    /// Computed in CreatePuzzle and read by RecenterAllGamePlayUIPos.
    /// </summary>
    Vector2 deltaShiftUp = Vector2.zero;
    Vector2 deltaShiftDown = Vector2.zero;

    /// <summary>
    /// Runs after MouseInput has set inputDuration; the snap changes inputLength for both the bend
    /// animation and ResultUI, which then judges it super close.
    /// </summary>
    private IEnumerator CheckResult()
    {
        // Within the tolerance the input is snapped onto the target. Since inputLength =
        // maxLength*duration/2, setting duration = 2*L/maxLength makes inputLength equal
        // puzzleLineLength exactly.
        if (Mathf.Abs(inputLength - puzzleLineLength) <= acceptableRange * maxLength)
            inputDuration = puzzleLineLength / maxLength * inputDurationMax;

        yield return StartCoroutine(ResultLineViewAnimation());

        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(ResultUI());
    }

    /// <summary>
    /// Bends the straight input line along the target one corner at a time. For vertex i, l_left is
    /// the input length left after the path up to vertex i-1; when nothing remains the animation
    /// ends early. The tail rotates from the previous direction to segment i, and for the first
    /// segment the previous direction is straight up, matching the vertical input line.
    /// </summary>
    private IEnumerator ResultLineViewAnimation()
    {
        float l_full = inputLength;
        for (int i = 1; i < puzzleLineVertices.Length; i++)
        {
            float l_left = l_full - GetPuzzleLinePartialLength(i);
            if (l_left <= 0)
                break;

            FMODUnity.RuntimeManager.PlayOneShot(bendSfx);

            bool isNoFirstPoint = i - 2 < 0;
            Vector3 p2 = puzzleLineVertices[i],
                p1 = puzzleLineVertices[i - 1],
                p0 = !isNoFirstPoint ? puzzleLineVertices[i - 2] : Vector3.zero;
            Vector3 v2 = p2 - p1,
                v1 = !isNoFirstPoint ? p1 - p0 : Vector3.up;

            float angle = GetAngleBetweenTwoVector(v1, v2);
            float progress = 0;
            // Each corner's rotation time scales with the turn angle's size, the share of length
            // still left and the target's size relative to maxLength.
            float duration = Mathf.Abs(angle) * roundRotateSpeed * (l_left / l_full) * (puzzleLineLength / maxLength);

            Vector2 v_left = Vector2.zero;
            // Example: a quarter turn (π/2), roundRotateSpeed 0.5, half the length left and a
            // target of maxLength/2 give about 0.098 s. A zero angle gives zero duration, so the
            // loop body never runs for that corner.
            while (progress < duration)
            {
                // The fixed vertices before i are rebuilt every frame, and the moving tail is
                // appended to them.
                List<Vector3> points = new List<Vector3>();
                for (int j = 0; j < i; j++)
                    points.Add(puzzleLineVertices[j]);

                if (progress == duration) break;

                progress += Time.deltaTime;
                progress = Mathf.Min(progress, duration);

                float t = progress / duration;
                Vector3 v = Vector3.Slerp(v1.normalized, v2.normalized, t);
                Vector2 v_dir = v.normalized;
                v_left = v_dir * l_left;

                float _l_left = l_left;

                Vector2 a0 = puzzleLineVertices[i - 1],
                    a1 = a0 + v_left;

                for (int j = i + 1; j < puzzleLineVertices.Length; j++)
                {
                    Vector2 b0 = puzzleLineVertices[j - 1],
                        b1 = puzzleLineVertices[j];

                    // When the rotating tail crosses a later segment away from its endpoints, it
                    // is folded onto that segment and the length used so far is subtracted.
                    if (FindIntersectionBetweenVector(a0, a1, b0, b1, out Vector2 intersection) && intersection != b0 && intersection != b1)
                    {
                        Vector2 _d = intersection - a0;
                        _l_left -= _d.magnitude;
                        points.Add(intersection);

                        Vector2 next = (b1 - intersection).normalized;

                        a0 = intersection;
                        a1 = a0 + next * _l_left;

                        // The tail is also wrapped at that segment's end vertex, blending from the
                        // next segment's direction back toward the folded one by tailEaseCurve at
                        // the same progress t.
                        if (j + 1 < puzzleLineVertices.Length)
                        {
                            intersection = puzzleLineVertices[j];
                            _d = intersection - a0;
                            _l_left -= _d.magnitude;

                            Vector2 cur;
                            Vector3 nex = puzzleLineVertices[j + 1] - puzzleLineVertices[j];
                            cur = nex.normalized;

                            points.Add(intersection);

                            float tr = DOVirtual.EasedValue(0, 1, t, tailEaseCurve);
                            next = Vector3.Slerp(cur, next, tr).normalized;

                            a0 = intersection;
                            a1 = a0 + next * _l_left;
                        }
                    }
                }
                // a1 is wherever the remaining length ends after all folds.
                points.Add(a1);

                SetLineView(playerLine, points.ToArray());
                yield return null;
            }
        }
    }

    /// <summary>
    /// Path length from vertex 0 to vertex index-1, so index 1 gives 0; any index outside 1 to
    /// Length-1 throws.
    /// </summary>
    private float GetPuzzleLinePartialLength(int index)
    {
        if (index < 1 || index >= puzzleLineVertices.Length)
            throw new Exception("index invalid");

        float length = 0;
        for (int i = 1; i < index; i++)
            length += (puzzleLineVertices[i] - puzzleLineVertices[i - 1]).magnitude;

        return length;
    }

    /// <summary>
    /// Vector2.Angle gives unsigned degrees from 0 to 180, converted here to radians from 0 to π:
    /// 90° becomes π/2.
    /// </summary>
    private float GetMinAngleBetweenTwoVector(Vector2 a, Vector2 b)
    {
        float _2PI = 2 * Mathf.PI;
        float deltaAngle = Vector2.Angle(a, b) / 360 * _2PI;
        deltaAngle %= _2PI;

        if (deltaAngle < 0)
            deltaAngle += _2PI;

        return deltaAngle;
    }

    /// <summary>
    /// The sign comes from the z of cross(b, a): from a = up to b = right it is +1, so clockwise
    /// turns are positive. Mathf.Sign returns 1 for zero, so parallel vectors count as positive.
    /// </summary>
    private float GetAngleBetweenTwoVector(Vector2 a, Vector2 b)
    {
        float minAngle = GetMinAngleBetweenTwoVector(a, b);
        float sign = Mathf.Sign(Vector3.Cross(b, a).z);
        return minAngle * sign;
    }

    /// <summary>
    /// A fraction of maxLength: with maxLength 90, anything within 0.9 units counts as exact and is
    /// snapped.
    /// </summary>
    [SerializeField] private float acceptableRange = 0.01f;
    /// <summary>
    /// deltaRatio is the shortfall as a share of the target, negative for an overshoot. With a
    /// target of 100 and okRange 0.2: 97 is excellent for 3, 92 is good for 2, 85 is ok for 1 and
    /// resets combo, while 75 or any overshoot beyond the snap ends the game.
    /// </summary>
    private IEnumerator ResultUI()
    {
        ResetTextLevel();

        float delta = puzzleLineLength - inputLength;
        float deltaRatio = delta / puzzleLineLength;
        bool superClose = Mathf.Abs(inputLength - puzzleLineLength) < acceptableRange * maxLength;
        float fixRatio = superClose ? 0 : deltaRatio;

        int ratePoint = 0;
        string rating = string.Empty;
        Color addTextColor = Color.white;

        if (superClose)
        {
            exactly_in_a_row_count++;
            if (exactly_in_a_row_count >= 3)
            {
                GameDataManager.RegistExactly_3Times_In_A_Row();
            }
        }
        else
        {
            exactly_in_a_row_count = 0;
        }

        // A miss ends here, before any stars or score change; GamePlayState sees isGaming false.
        if (fixRatio < 0 || fixRatio > okRange)
        {
            GameOver();

            ratePoint = 0;

            yield break;
        }
        else
        {
            if (superClose)
            {
                combo++;
                rating = $"{ScriptLocalization.perfect} + ";
                ratePoint = 5;
                addTextColor = SkinManager.CurrentSkin.exactlyColor;
            }
            else if (fixRatio <= perfectRange)
            {
                combo++;
                rating = $"{ScriptLocalization.excellent} + ";
                ratePoint = 3;
                addTextColor = SkinManager.CurrentSkin.perfectColor;
            }
            else if (fixRatio <= goodRange)
            {
                combo++;
                rating = $"{ScriptLocalization.good} + ";
                ratePoint = 2;
                addTextColor = SkinManager.CurrentSkin.goodColor;
            }
            else if (fixRatio <= okRange)
            {
                combo = 0;
                rating = $"{ScriptLocalization.ok} + ";
                ratePoint = 1;
                addTextColor = SkinManager.CurrentSkin.okColor;

                GameDataManager.RegistOKRound();
            }
        }

        int addPoint = ratePoint;
        // Stars are not doubled by combo; only the score is.
        gameCurrencyEarns += ratePoint;

        _textPitchParam.setValue(ratePoint * 0.1f);
        yield return StartCoroutine(StarGrowUI(ratePoint));

        PlayTextSound();

        addText.SetTextColor(addTextColor);
        addText.SetTextAnimation(rating + ratePoint.ToString());
        yield return new WaitForSeconds(0.15f);

        // From the second consecutive non-ok success the round's points double: a second excellent
        // in a row adds 6 to the score but 3 stars. The combo sound plays only from the third.
        if (combo > 1)
        {
            int comboBonus = Mathf.Clamp(combo, 0, 5);
            if (combo > 2)
                FMODUnity.RuntimeManager.PlayOneShot(comboSfx);

            PlayTextSound();
            _textEvent.start();
            yield return comboText.SetTextAnimation($"{ScriptLocalization.combo} X 2");
            addPoint *= 2;

            float comboTextSuckDuration = 0.5f;
            comboText.rectTransform.DOAnchorPos(addTextPos, comboTextSuckDuration).SetEase(Ease.InBack);
            yield return new WaitForSeconds(comboTextSuckDuration);

            comboText.ClearTextInstant();
            PlayTextSound();
            yield return addText.SetTextAnimation(rating + addPoint.ToString());
        }
        else
        {
            // Without a combo, leftover combo text from an earlier round shrinks away first.
            if (comboText.textComponent.text != string.Empty)
            {
                float wait = 0.3f;
                comboText.transform.localScale = Vector3.one;
                comboText.transform.DOScale(Vector3.zero, wait).SetEase(Ease.InBack);
                yield return new WaitForSeconds(wait);
                comboText.ClearTextInstant();
            }
            yield return new WaitForSeconds(0.2f);
        }

        float addTextSuckDuration = 0.3f;
        addText.rectTransform.DOAnchorPos(scoreTextPos, addTextSuckDuration).SetEase(Ease.InCubic);
        yield return new WaitForSeconds(addTextSuckDuration);
        addText.ClearTextInstant();

        gameScore += addPoint;
        // The count-up lasts 0.1 s per point added.
        yield return scoreText.SetNumberAnimation(gameScore, addPoint * 0.1f);
        yield return new WaitForSeconds(0.25f);

        // The first round of a session to pass the stored top score shows the banner and sets
        // isTopScore; later rounds only replay the shine particles.
        if (gameScore > GameDataManager.TopScore)
        {
            if (!newRecordText.gameObject.activeSelf)
            {
                newRecordText.gameObject.SetActive(true);
                isTopScore = true;
                yield return newRecordText.PlayAnimation();
            }
            else
            {
                newRecordShineParticles.Play();
            }
        }

        float targetX = addCurrencyText.rectTransform.position.x;
        float targetY = addCurrencyText.rectTransform.position.y;
        float starSuckDuration = 0.5f;
        // Each earned star flies to the currency counter with separate X and Y easing; star i
        // shows its running total, so with 10 stars after adding 3 the counter reads 8, 9 and then
        // 10.
        for (int i = 0; i < ratePoint; i++)
        {
            stars[i].rectTransform.DOMoveX(targetX, starSuckDuration).SetEase(Ease.OutCubic);
            stars[i].rectTransform.DOMoveY(targetY, starSuckDuration).SetEase(Ease.InCirc);
            StartCoroutine(StarExplodeAnimation(stars[i], starSuckDuration, gameCurrencyEarns - (ratePoint - i) + 1));
            yield return new WaitForSeconds(starSuckDuration * 0.25f);

        }
    }

    private void ResetTextLevel()
    {
        textLevel = 1;
    }

    /// <summary>
    /// Starts the text sound and raises textLevel, which stays within 1 to 3.
    /// </summary>
    private void PlayTextSound()
    {
        _textEvent.start();
        textLevel++;
        textLevel = Mathf.Clamp(textLevel, 1, 3);
    }

    /// <summary>
    /// Started without yielding, so the star disappearances overlap; it updates the counter as each
    /// star lands.
    /// </summary>
    private IEnumerator StarExplodeAnimation(UISimpleAnimator star, float wait, int value)
    {
        yield return new WaitForSeconds(wait);
        star.Play("Dissapear");
        addCurrencyText.SetTextAnimation(value.ToString());
    }

    private void PlayStarSFX(int level = 0)
    {
        _starParam.setValue(level);
        _starEvent.start();
    }

    /// <summary>
    /// The first three stars appear 0.15 s apart. The fourth comes after an extra 0.3 s with the
    /// exact particles, and the fifth follows it in the same frame, because waits run only for i
    /// &lt; 3; only a perfect rating reaches them.
    /// </summary>
    private IEnumerator StarGrowUI(int starCount)
    {
        ClearStars();
        for (int i = 0; i < starCount; i++)
        {
            if (i == 3)
            {
                yield return starGrowWait;
                yield return starGrowWait;

                exactlyParticles.Play();
            }

            stars[i].gameObject.SetActive(true);
            stars[i].Play("Star");
            PlayStarSFX(i + 1);
            if (i < 3)
                yield return starGrowWait;
        }
    }

    /// <summary>
    /// Zero size and inactive, so RecenterAllGamePlayUIPos and StarGrowUI start from hidden stars.
    /// </summary>
    private void ClearStars()
    {
        foreach (UISimpleAnimator star in stars)
        {
            star.rectTransform.sizeDelta = Vector2.zero;
            star.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picks a miss message by how far off the line was, measured past the target for an overshoot
    /// or short of the tolerance edge puzzleLineLength*(1-okRange) for an undershoot. Under 5% of
    /// maxLength uses the almost_ key, under 10% no_ and beyond that over_: with maxLength 90, an
    /// overshoot of 3 is almost_. The integer Random.Range excludes its upper bound, so the suffix
    /// is 1 or 2.
    /// </summary>
    private IEnumerator GameOverUIAnimation()
    {
        if (isTopScore)
            newRecordVfx.Play();

        float delta = puzzleLineLength - inputLength;
        float deltaRatio = delta / puzzleLineLength;

        int key_min, key_max;
        key_min = 1;
        key_max = 2;

        string[] no_keys = { "almost_", "no_", "over_" };
        string no_key;
        if (inputLength > puzzleLineLength)
        {
            float _d = inputLength - puzzleLineLength;
            if (_d < maxLength * 0.05f)
                no_key = no_keys[0];
            else if (_d < maxLength * 0.1f)
                no_key = no_keys[1];
            else
                no_key = no_keys[2];
        }
        else
        {
            float _d = (puzzleLineLength * (1 - okRange)) - inputLength;
            if (_d < maxLength * 0.05f)
                no_key = no_keys[0];
            else if (_d < maxLength * 0.1f)
                no_key = no_keys[1];
            else
                no_key = no_keys[2];
        }

        int r = UnityEngine.Random.Range(key_min, key_max + 1);
        string no_string = ScriptLocalization.Get($"{no_key}{r}");
        noGameOverText.SetTextInstant(isTopScore ? ScriptLocalization.new_record : no_string);

        gameOverAnimation.gameObject.SetActive(true);
        FMODUnity.RuntimeManager.PlayOneShot(gameOverKey);
        yield return gameOverAnimation.Play("GameOver");

        // Shakes the camera and the game-over view together for the final half second before the
        // view is hidden.
        mainCam.DOShakePosition(0.5f, 10f, 100, 90, true);
        gameOverAnimation.transform.DOShakePosition(0.5f, 10f, 100,90, false, true);

        yield return new WaitForSeconds(0.5f);
        gameOverAnimation.gameObject.SetActive(false);
    }

    /// <summary>
    /// Jumps the camera cameraPanDistance left of the shape and one unit toward negative z, then
    /// slides it back to the center so the shape enters from the right.
    /// </summary>
    private IEnumerator PuzzlePanInCamera()
    {
        mainCam.transform.position = camCenter + Vector3.left * cameraPanDistance + Vector3.back;

        mainCam.transform.DOMoveX(camCenter.x, cameraPanInDuration, true).SetEase(shapeInCurve);
        FMODUnity.RuntimeManager.PlayOneShot(_shapeIn);
        yield return new WaitForSeconds(cameraPanInDuration);
    }

    /// <summary>
    /// Starts from the centered view and moves the camera right by cameraPanDistance, so the solved
    /// shape leaves to the left.
    /// </summary>
    private IEnumerator PuzzlePanOutCamera()
    {
        mainCam.transform.position = camCenter + Vector3.back;
        mainCam.transform.DOMoveX(camCenter.x + cameraPanDistance, cameraPanOutDuration, true).SetEase(shapeOutCurve);
        FMODUnity.RuntimeManager.PlayOneShot(_shapeOut);
        yield return new WaitForSeconds(cameraPanOutDuration);
    }

    /// <summary>
    /// Starts the camera 200 units above the shape and drops it over 1 s for the session's first
    /// puzzle.
    /// </summary>
    private IEnumerator GamePanInCamera()
    {
        float gamePanInDuration = 1;
        mainCam.transform.position = camCenter + Vector3.up * 200 + Vector3.back;

        mainCam.transform.DOMoveY(camCenter.y, gamePanInDuration).SetEase(Ease.OutCubic);
        FMODUnity.RuntimeManager.PlayOneShot(_shapeInGame);
        yield return new WaitForSeconds(gamePanInDuration);
    }

    /// <summary>
    /// Reverse of GamePanInCamera: the camera rises 200 units over 1 s.
    /// </summary>
    private IEnumerator GamePanOutCamera()
    {
        float gamePanOutDuration = 1;
        mainCam.transform.position = camCenter;
        mainCam.transform.DOMoveY(camCenter.y + 200, gamePanOutDuration).SetEase(Ease.InCubic);
        yield return new WaitForSeconds(gamePanOutDuration);
    }

    public void OnPlayTutorial()
    {
        StartCoroutine(WatchTutorial());
    }

    /// <summary>
    /// While the flag is set, MouseInput ignores presses; a click or Escape clears it. The flag is
    /// cleared only after Hide finishes, so the click that closes the tutorial no longer counts as
    /// a fresh press and does not start input. StopAllCoroutines on the animator cuts the running
    /// Loop before Hide.
    /// </summary>
    private IEnumerator WatchTutorial()
    {
        isWatchingTutorial = true;
        tutorialAnimation.gameObject.SetActive(isWatchingTutorial);
        yield return tutorialAnimation.Play("Show");

        StartCoroutine(LoopAnimation());
        while (!Input.GetMouseButtonDown(0) && isWatchingTutorial)
        {
            yield return null;
        }
        tutorialAnimation.StopAllCoroutines();
        yield return tutorialAnimation.Play("Hide");
        isWatchingTutorial = false;
        tutorialAnimation.gameObject.SetActive(isWatchingTutorial);
    }

    /// <summary>
    /// Replays Loop until WatchTutorial or Update clears the flag.
    /// </summary>
    private IEnumerator LoopAnimation()
    {
        while (isWatchingTutorial)
        {
            yield return tutorialAnimation.Play("Loop");
        }
    }

    public void OnOpenOptionPanel()
    {
        optionPanel.StopAllCoroutines();
        optionPanel.Play("Show");
        isShowingOptionPanel = true;
    }

    public void OnCloseOptionPanel()
    {
        optionPanel.StopAllCoroutines();
        optionPanel.Play("Hide");
        isShowingOptionPanel = false;
    }

    /// <summary>
    /// Stopping the session coroutine means RegistGameData is never reached, so nothing is saved
    /// for an abandoned session.
    /// </summary>
    public void OnBackToHome()
    {
        isGaming = false;
        StopCoroutine(gamePlayState);
        GameController.ReAwakeApplicationState();

        SetGameObjectFolderActive(false);
        OnCloseOptionPanel();
    }

    /// <summary>
    /// Escape first closes the tutorial, then with the option panel open returns home, and
    /// otherwise opens the option panel.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isWatchingTutorial)
            {
                isWatchingTutorial = false;
            }
            else if (isShowingOptionPanel)
            {
                OnBackToHome();
            }
            else
            {
                OnOpenOptionPanel();
            }
        }
    }
}
