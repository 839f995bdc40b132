using UnityEngine;

/**
 * Simple ZalvovexGuid script that guarentees a unique ID for every ZalvovexGuid component
 */
[ExecuteInEditMode]
public class ZalvovexGuid : MonoBehaviour {
	/// <summary>
	/// Each new instance generates an ID. On load, Unity's deserialization replaces it with the
	/// saved value.
	/// </summary>
	[System.Serializable]
	public class SHMGUID {
		public string zalvovexGUID = null;

		public SHMGUID() {
			zalvovexGUID = ZalvovexUtils.GenerateGuid();
		}

		public override string ToString() {
			return zalvovexGUID;
		}

		public static implicit operator string(SHMGUID data) {
			return data.zalvovexGUID;
		}
	}

	public SHMGUID zalvovexGUID = new SHMGUID();
}
