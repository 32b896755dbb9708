// Stand-in for Full Inspector (FullInspector), an editor serialization library: the MonoBehaviour base
// whose fields (dictionaries too) the scene fills.
namespace FullInspector
{
	public class BaseBehavior : UnityEngine.MonoBehaviour { }
}
