using UnityEngine;
using ZalvovexUtils;
using System.Collections.Generic;

[ExecuteInEditMode]
public class OrcSpeechData : Singleton<OrcSpeechData> {
    [MultilineAttribute]
    public List<string> speech;
}
