/*
 * Exercises the core round: growing the player line while pressed, rating it against the outline,
 * scoring, the camera pan, shape selection and the static geometry helpers on GamePlayManager.
 * Tests read and write private fields of the running GamePlayManager (Game) through Get and
 * reflection, so renaming those fields breaks them. PlayAndDismissTutorial is the entry for tests
 * without PastTutorial: it waits for the tutorial animation and clears it with one press and
 * release.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PelteVex;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest {

	void PlayAndDismissTutorial(){
		Run ("click OnPlayButton", "wait 1.5");
		Assert.True (Host.Visible (GameObject.Find ("TutorialAnimation").transform));
		Run ("press", "release", "wait 0.5");
		Assert.Null (GameObject.Find ("TutorialAnimation"));
	}

	[Fact]
	public void ARoundGrowsTheLineRatesItAndPansTheNextShapeIn(){
		Start ();
		PlayAndDismissTutorial ();
		Assert.Equal (3, FMODUnity.RuntimeManager.parameters ["State"]);
		var camCenter = Get<Vector3> (Game, "camCenter");
		Assert.Equal (camCenter.y, Camera.main.transform.position.y, 2);
		Assert.True (GameObject.Find ("PuzzleLine").GetComponent<LineRenderer> ().positionCount > 2);
		Assert.True (GameObject.Find ("OkLine").GetComponent<LineRenderer> ().positionCount > 2);

		float max = Get<float> (Game, "maxLength");
		Run ("press", "wait 0.98");
		var playerLine = GameObject.Find ("PlayerLine").GetComponent<LineRenderer> ();
		// After about 0.98 s of pressing, the tip is at half of maxLength, so the line grows by
		// maxLength/2 per second. The extra wait makes the total press about
		// 2·puzzleLineLength/maxLength seconds, so the line ends as long as the outline. For
		// example, maxLength 10 and outline 15 give a 3 s press.
		Assert.Equal (max / 2, playerLine.GetPosition (1).y, 0);
		host.Wait (Get<float> (Game, "puzzleLineLength") * 2 / max - 1);
		Run ("release");
		Assert.True (WaitUntil (() => playerLine.positionCount > 3, 1));
		// A perfect round spawns five stars, Star0 to Star4, and scores 5. A few seconds later
		// camCenter moves and the camera's x follows it.
		Assert.True (WaitUntil (() => Enumerable.Range (0, 5).All (i => GameObject.Find ("Star" + i) != null), 2));
		Assert.True (WaitUntil (() => Text ("ScoreText") == "5" && Text ("NewRecordText") == "New Record!", 3));
		host.Wait (3);
		Assert.NotEqual (camCenter, Get<Vector3> (Game, "camCenter"));
		Assert.Equal (Get<Vector3> (Game, "camCenter").x, Camera.main.transform.position.x, 0);
	}

	[Fact]
	public void AnExactLineBendsAroundCornersTurningEitherWayToTheOutlinesEnd(){
		PastTutorial ();
		// InitState(0) fixes the random shape order, so four perfect rounds include both Square
		// and SquareLeft and cover corners turned either way. Each time, the player line must end
		// within 0.01 of the outline's last vertex.
		Random.InitState (0);
		Start ();
		Run ("click OnPlayButton", "wait 1.2");
		var playerLine = GameObject.Find ("PlayerLine").GetComponent<LineRenderer> ();
		var shapes = new List<string> ();
		for (int round = 0; round < 4; round++) {
			Stretch (0, 0);
			Assert.True (WaitUntil (() => GameObject.Find ("Star0") != null, 3));
			shapes.Add (Get<Shape> (Game, "lastShape").name);
			var outline = Get<Vector3[]> (Game, "puzzleLineVertices");
			Assert.Equal (0, Vector3.Distance (outline [outline.Length - 1], playerLine.GetPosition (playerLine.positionCount - 1)), 2);
			host.Wait (6);
		}
		Assert.Contains ("Square", shapes);
		Assert.Contains ("SquareLeft", shapes);
	}

	[Fact]
	public void AGameEndsShortOfTheOkBandAndKeepsItsResults(){
		Start ();
		PlayAndDismissTutorial ();
		// 0.75·okRange is an OK result worth 1. Skip(1) pairs the next three perfect rounds with
		// 6, 16 and 26. The 0.3 miss then ends the game with 16 stars, a top score of 26, 4
		// rounds, 1 OK round and three exact rounds in a row.
		Stretch (0.75f * Get<float> (Game, "okRange"));
		foreach (var round in new[] { 1, 6, 16, 26 }.Skip (1)) {
			Stretch (0);
			Assert.Equal (round.ToString (), Text ("ScoreText"));
		}
		var lastShape = Get<Shape> (Game, "lastShape").name;
		Stretch (0.3f);
		Assert.Equal ("New Record!", Get<UIJuicyText> (Game, "noGameOverText").textComponent.text);
		Assert.Equal ("16", Text ("CurrencyText"));
		Assert.Equal ("26", Text ("TopScoreText"));
		Assert.True (GameObject.Find ("HighScoreParticles").GetComponent<ParticleSystem> ().isPlaying);
		Assert.NotNull (GameObject.Find ("TutorialUI"));
		Assert.Equal ("100%", Text ("LoadingText"));
		Assert.NotNull (GameObject.Find ("GifImage"));
		Assert.Contains ("Analytics: GameOver Star_Count=16, Score=26, Last_Shape=" + lastShape + ", Used_Skin_ID=0", Log);
		Assert.Equal (new[] { 16, 26, 26, 16, 1 }, new[] { GameDataManager.CURRENCY, GameDataManager.TopScore, GameDataManager.LastGameScore,
			GameDataManager.LastGameCurrencyEarns, GameDataManager.TotalPlayTime });
		Assert.Equal (4, GameDataBridge.GetInt ("TotalPlayRound", 0));
		Assert.Equal (1, GameDataBridge.GetInt ("OKRounds", 0));
		Assert.True (GameDataBridge.GetBool ("Exactly3InARow", false));
		Assert.Contains (lastShape, GameDataBridge.GetString ("PlayedShapes", ""));
	}

	[Fact]
	public void RatingBandsScoreAndTwoNonOkInARowDoubleThePoints(){
		PastTutorial ();
		// Top score 100 keeps this game from being a record. The score moves 3, 7, 8, 13: the
		// second non-perfect round in a row shows Combo X 2. The last short line ends the game
		// with one of the near-miss texts.
		GameDataManager.SetTopScore (100);
		Start ();
		Run ("click OnPlayButton", "wait 1.2");
		Stretch (0.019f);
		Assert.Equal ("3", Text ("ScoreText"));
		Stretch (0.375f * Get<float> (Game, "okRange"), 0);
		Assert.True (WaitUntil (() => Text ("ComboText") == "Combo X 2", 3));
		host.Wait (5);
		Assert.Equal ("7", Text ("ScoreText"));
		Stretch (0.75f * Get<float> (Game, "okRange"));
		Assert.Equal ("8", Text ("ScoreText"));
		Stretch (0);
		Assert.Equal ("13", Text ("ScoreText"));
		Stretch (-0.02f);
		Assert.Contains (Get<UIJuicyText> (Game, "noGameOverText").textComponent.text, new[] { "Almost!", "So close!" });
	}

	Shape NextShape(int score){
		// Calls the private GetLevelShape with the score and stores its result in lastShape, as a
		// round would. The next call sees that shape, so the no-repeat rule applies.
		var shape = (Shape)typeof(GamePlayManager).GetMethod ("GetLevelShape", BindingFlags.Instance | BindingFlags.NonPublic).Invoke (Game, new object[] { score });
		typeof(GamePlayManager).GetField ("lastShape", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (Game, shape);
		return shape;
	}

	[Fact]
	public void ShapesUnlockByScoreUseEveryGroupFirstAndNeverRepeatInARow(){
		Start ();
		// Scores 0 and 3 give the two squares in either order, and 4 brings in the Triangle group.
		// At 8 the first pick is LShape, and 60 picks use 5 shapes with no shape twice in a row.
		var first = new[] { NextShape (0), NextShape (3) };
		Assert.Equal (new[] { "Square", "SquareLeft" }, first.Select (s => s.name).OrderBy (n => n));
		Assert.Equal ("Triangle", NextShape (4).GetLevelGroup ());
		Assert.Equal ("LShape", NextShape (8).name);
		var shapes = Enumerable.Range (0, 60).Select (i => NextShape (8)).ToList ();
		Assert.Equal (5, shapes.Distinct ().Count ());
		Assert.DoesNotContain (Enumerable.Range (1, 59), i => shapes [i] == shapes [i - 1]);
	}

	[Fact]
	public void ShapeGeometryNormalizesScalesAndCentres(){
		// For the 4 by 2 rectangle from (0,0) to (-4,2), the centre is (-2,1) and NormalizeShape
		// maps corner (-4,2) to (-1/3, 1/6). Scaling by 2 gives (-8,4), and a Vector2 scales each
		// axis on its own, so (1,3) gives (-4,6).
		var points = new[] { Vector3.zero, new Vector3 (0, 2), new Vector3 (-4, 2), new Vector3 (-4, 0), Vector3.zero };
		Assert.Equal (new Vector3 (-2, 1), GamePlayManager.GetShapeRectangleCenter (points));
		var unit = GamePlayManager.NormalizeShape (points.ToArray ());
		Assert.Equal (new Vector3 (-1f / 3, 1f / 6), unit [2]);
		Assert.Equal (new Vector3 (-8, 4), GamePlayManager.ScaleShape (points.ToArray (), 2) [2]);
		Assert.Equal (new Vector3 (-4, 6), GamePlayManager.ScaleShape (points.ToArray (), new Vector2 (1, 3)) [2]);
	}

	[Fact]
	public void SegmentsCrossOnlyWithinBothAndNeverWhenParallel(){
		Vector2 at;
		// The diagonals cross at (2,2), and parallel segments never count. The segment ending at
		// (1,1) stops short of where the lines would meet, so it returns false.
		Assert.True (GamePlayManager.FindIntersectionBetweenVector (Vector2.zero, new Vector2 (4, 4), new Vector2 (0, 4), new Vector2 (4, 0), out at));
		Assert.Equal (new Vector2 (2, 2), at);
		Assert.False (GamePlayManager.FindIntersectionBetweenVector (Vector2.zero, new Vector2 (4, 0), new Vector2 (0, 1), new Vector2 (4, 1), out at));
		Assert.False (GamePlayManager.FindIntersectionBetweenVector (Vector2.zero, new Vector2 (1, 1), new Vector2 (0, 4), new Vector2 (4, 0), out at));
	}
}
