// Stand-in for UnityEngine.MonoBehaviour: script messages, coroutines and Invoke.
namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
	}
}
