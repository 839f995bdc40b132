/*
 * Shows its child objects only while PlayerBombTargeter.canBomb is true, toggling them only when
 * that flag changes.
 */
using UnityEngine;

public class NGUIBombTutorialText : MonoBehaviour {
    bool en = false;

    void Start() {
        foreach(Transform child in transform) {
            child.gameObject.SetActive(false);
        }
    }

    void Update() {
        if(en != PlayerBombTargeter.canBomb) {
            en = PlayerBombTargeter.canBomb;
            foreach(Transform child in transform) {
                child.gameObject.SetActive(en);
            }

        }
    }
}
