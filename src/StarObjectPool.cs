using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Pooled star sprites that fly to a target and go back to the pool.
/// </summary>
public class StarObjectPool : MonoBehaviour {

	public static StarObjectPool instance;

	[SerializeField]
	float starMotionDuration = 0.5f;

	/// <summary>
	/// Waits as long as one star's flight.
	/// </summary>
	public WaitForSeconds starMotionWait;

	readonly Stack<SpriteRenderer> pool = new Stack<SpriteRenderer> ();

	void Awake(){
		instance = this;
		starMotionWait = new WaitForSeconds (starMotionDuration);
	}

	public static SpriteRenderer GetStar(){
		var star = instance.pool.Count > 0 ? instance.pool.Pop () : new GameObject ("Star").AddComponent<SpriteRenderer> ();
		star.transform.parent = instance.transform;
		star.gameObject.SetActive (true);
		return star;
	}

	public static void StartStarMotion(SpriteRenderer star, Vector3 target){
		instance.StartCoroutine (instance.StarMotion (star, target));
	}

	IEnumerator StarMotion(SpriteRenderer star, Vector3 target){
		star.transform.DOMove (target, starMotionDuration).SetEase (Ease.InCubic);
		yield return starMotionWait;
		star.gameObject.SetActive (false);
		pool.Push (star);
	}
}
