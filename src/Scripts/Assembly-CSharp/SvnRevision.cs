/*
 * Reads an integer from the NTDversion text asset in Resources and returns -1 when the asset is
 * missing; int.Parse throws on non-numeric text.
 */
using UnityEngine;

public class SvnRevision {

    const string RevResourceFile = "NTDversion";
    const string RevResourceFullPath = "Resources/NTDversion.txt";



    public static int GetRevision()
    {
        return GetRevisionFromFile();
    }

    static int GetRevisionFromFile()
    {
        TextAsset t = Resources.Load(RevResourceFile, typeof(TextAsset)) as TextAsset;
        if (t)
        {
                return int.Parse(t.text);
        }
        return -1;
    }
}
