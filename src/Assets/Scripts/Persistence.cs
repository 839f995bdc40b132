/*
 * Keeps this singleton alive across scene loads by passing it to DontDestroyOnLoad in Awake.
 */
using UnityEngine;

public class Persistence : ZalvovexUtils.Singleton<Persistence> {

    void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
