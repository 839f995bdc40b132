// Stand-in for Unity's Animator and ParticleSystem: parameters, layer weights and play state are kept; nothing is animated or emitted.
using System.Collections.Generic;

namespace UnityEngine {
	public struct AnimatorStateInfo {
		public int nameHash;
	}

	public class Animator : Behaviour {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		/// <summary>
		/// Always one layer, unlike Unity's controller-defined count.
		/// </summary>
		float[] layerWeights = { 1f };
		AnimatorStateInfo state;

		public int layerCount { get { return layerWeights.Length; } }
		public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) ? (float)v : 0f; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
		/// <summary>
		/// Here the state changes at once; Unity reports it only after the Animator's next update.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime) {
			state = new AnimatorStateInfo { nameHash = stateNameHash };
		}
	}

	public class ParticleSystem : Component {
		bool playing = true;
		public float startSize = 1f;
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
