/*
 * Marks the checkpoint the player last came within radius of, polling every updateFrequency
 * seconds in a coroutine. The static lastTouchedCheckpoint is shared by all checkpoints: the
 * current one is coloured red and the others white. When toggleOrcSpawner is set, only the current
 * checkpoint keeps its OrcSpawner enabled. Awake and Reset clear the selection, so no checkpoint
 * counts as current until the player touches one.
 */
using UnityEngine;
using System.Collections;

public class Checkpoint : MonoBehaviour {
    public static Checkpoint lastTouchedCheckpoint = null;
    private static Color CurrentColor = Color.red, OtherColor = Color.white;
    private OrcSpawner spawner;

    public float radius = 0.49f;
    public bool toggleOrcSpawner = true;
    public float updateFrequency = 0.2f;

    public static void Reset() {
        lastTouchedCheckpoint = null;
    }

    void Awake() {
        spawner = GetComponent<OrcSpawner>();
        // The OrcSpawner reference converts to bool, so toggleOrcSpawner stays true only when a
        // spawner exists, and the loop can then use spawner without a null check.
        toggleOrcSpawner &= spawner;
        lastTouchedCheckpoint = null;
    }
	// Use this for initialization
	void Start () {
        StartCoroutine(DoCheck());
	}
	
	IEnumerator DoCheck () {
        while (true) {
            Vector2 localPos = PlayerMover.GetPlayerHitable().lastPos;
            // Squared distances in local map coordinates avoid a square root; the default radius
            // of 0.49 gives a threshold of about 0.24.
            if ((localPos - TileBase.WorldToLocal(transform.position)).sqrMagnitude < ZalvovexMath.Sqr(radius)) {
                if (lastTouchedCheckpoint != this) {
                    lastTouchedCheckpoint = this;
                }
            }
            // The colour and spawner state are reapplied on every tick, so a checkpoint gives them
            // up on the next tick after another one becomes current.
            if (lastTouchedCheckpoint != this) {
                renderer.material.color = OtherColor;
                if (toggleOrcSpawner && spawner.enabled)
                    spawner.enabled = false;
            } else {
                renderer.material.color = CurrentColor;
                if (toggleOrcSpawner && !spawner.enabled)
                    spawner.enabled = true;
            }
            yield return new WaitForSeconds(updateFrequency);
        }
	}
	
    void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(TileBase.LocalToWorld(TileBase.WorldToLocal(transform.position)), radius);
    }
}
