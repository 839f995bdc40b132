/*
 * Stores the sergeant's speech lines as an editable singleton list.
 */
using UnityEngine;
using static ShmUtils;
using System.Collections.Generic;

[ExecuteInEditMode]
public class OrcSpeechData : Singleton<OrcSpeechData> {
    [MultilineAttribute]
    public List<string> speech;
}
