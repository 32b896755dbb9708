/*
 * A level asset holding a star threshold and points. Its group falls back to the asset name when
 * rawLevelGroup is empty.
 */
using UnityEngine;

using PelteVex;
using System;


[Serializable]

public class Shape : ScriptableObject{

	public int levelStarsThreshold;

	public string rawLevelGroup;
	public Vector3[] points;


	public string GetLevelGroup(){
		var _levelGroup = rawLevelGroup;

		if(_levelGroup == string.Empty){
			_levelGroup = name;
		}

		return _levelGroup;
	}

	public override string ToString ()
	{
		return name;
	}
}
