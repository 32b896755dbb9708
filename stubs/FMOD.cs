// Stand-in for the FMOD Studio audio engine (FMOD, FMODUnity), a device: nothing is heard; it keeps
// the events that play and each parameter's last value, so a test or a person can read them.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
	public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

	public class EventInstance
	{
		internal string path;
		public void start() { FMODUnity.RuntimeManager.playing.Add(this); }
		public void stop(STOP_MODE mode) { FMODUnity.RuntimeManager.playing.Remove(this); }
		public void release() { }
		public void getParameter(string name, out ParameterInstance instance) { instance = new ParameterInstance { name = name }; }
		public override string ToString() { return path; }
	}

	public class ParameterInstance
	{
		internal string name;
		public void setValue(float value) { FMODUnity.RuntimeManager.parameters[name] = value; }
	}
}

namespace FMODUnity
{
	[AttributeUsage(AttributeTargets.Field)]
	public class EventRefAttribute : Attribute { }

	public static class RuntimeManager
	{
		public static readonly HashSet<FMOD.Studio.EventInstance> playing = new HashSet<FMOD.Studio.EventInstance>();
		public static readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		public static readonly List<string> oneShots = new List<string>();

		public static FMOD.Studio.EventInstance CreateInstance(string path) { return new FMOD.Studio.EventInstance { path = path }; }
		public static void PlayOneShot(string path) { oneShots.Add(path); }
	}
}
