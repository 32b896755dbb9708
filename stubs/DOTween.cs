// Stand-in for DOTween (DG.Tweening): the tweens the game starts really move their targets, one step
// each engine frame, with the eases it names (OutQuad unless set).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Only these five eases exist here, while DOTween's Ease has many more; a tween that never
	/// calls SetEase keeps the OutQuad curve that Tweener starts with.
	/// </summary>
	public enum Ease { InBack, InCubic, OutCubic, InCirc, InOutCubic }

	public class Tweener
	{
		internal Component target;
		internal float duration, elapsed;
		internal Action<float> apply;
		internal Func<float, float> ease = t => 1 - (1 - t) * (1 - t);
	}

	class TweenRunner : MonoBehaviour
	{
		static TweenRunner runner;
		readonly List<Tweener> tweens = new List<Tweener>();

		internal static Tweener Start(Component target, float duration, Action<float> apply)
		{
			if (runner == null)
			{
				var go = new GameObject("[DOTween]");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<TweenRunner>();
			}
			var tween = new Tweener { target = target, duration = duration, apply = apply };
			runner.tweens.Add(tween);
			return tween;
		}

		void Update()
		{
			foreach (var tween in tweens.ToArray())
			{
				tween.elapsed += Time.deltaTime;
				float progress = Mathf.Clamp01(tween.elapsed / tween.duration);
				if (tween.target != null) tween.apply(tween.ease(progress));
				if (progress >= 1 || tween.target == null) tweens.Remove(tween);
			}
		}
	}

	public static class ShortcutExtensions
	{
		static float Snap(float value, bool snapping) { return snapping ? Mathf.Round(value) : value; }

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
		{
			Vector2 from = target.anchoredPosition;
			return TweenRunner.Start(target, duration, t => target.anchoredPosition = Vector3.LerpUnclamped(from, endValue, t));
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = target.position;
			return TweenRunner.Start(target, duration, t => target.position = Vector3.LerpUnclamped(from, endValue, t));
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			float from = target.position.x;
			return TweenRunner.Start(target, duration, t => target.position = new Vector3(Snap(from + (endValue - from) * t, snapping), target.position.y, target.position.z));
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			float from = target.position.y;
			return TweenRunner.Start(target, duration, t => target.position = new Vector3(target.position.x, Snap(from + (endValue - from) * t, snapping), target.position.z));
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = target.localScale;
			return TweenRunner.Start(target, duration, t => target.localScale = Vector3.LerpUnclamped(from, endValue, t));
		}

		// Random offsets up to strength around the start position, fading out when asked, back at the
		// start when done.
		public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
		{
			Vector3 origin = target.localPosition;
			var tween = TweenRunner.Start(target, duration, t =>
			{
				// A new random offset is drawn every frame and faded linearly, and vibrato and
				// randomness are ignored; in DOTween they set how many shakes happen and how much
				// their directions vary.
				Vector3 offset = t >= 1 ? Vector3.zero : UnityEngine.Random.insideUnitSphere * strength * (fadeOut ? 1 - t : 1);
				target.localPosition = origin + new Vector3(Snap(offset.x, snapping), Snap(offset.y, snapping), 0);
			});
			tween.ease = t => t;
			return tween;
		}

		public static Tweener DOShakePosition(this Camera target, float duration, float strength, int vibrato, float randomness, bool fadeOut)
		{
			return target.transform.DOShakePosition(duration, strength, vibrato, randomness, false, fadeOut);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T tween, Ease ease) where T : Tweener
		{
			switch (ease)
			{
				case Ease.InBack: tween.ease = t => 2.70158f * t * t * t - 1.70158f * t * t; break;
				case Ease.InCubic: tween.ease = t => t * t * t; break;
				case Ease.OutCubic: tween.ease = t => 1 - (1 - t) * (1 - t) * (1 - t); break;
				case Ease.InCirc: tween.ease = t => 1 - Mathf.Sqrt(1 - t * t); break;
				case Ease.InOutCubic: tween.ease = t => t < 0.5f ? 4 * t * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) * (2 - 2 * t) / 2; break;
			}
			return tween;
		}

		public static T SetEase<T>(this T tween, AnimationCurve curve) where T : Tweener
		{
			tween.ease = curve.Evaluate;
			return tween;
		}
	}

	public static class DOVirtual
	{
		public static float EasedValue(float from, float to, float lifetimePercentage, AnimationCurve easeCurve)
		{
			return from + (to - from) * easeCurve.Evaluate(lifetimePercentage);
		}
	}
}
