using UnityEngine;

public class SvnRevision {

    const string RevResourceFile = "NTDversion";
    const string RevResourceFullPath = "Resources/NTDversion.txt";



    public static int GetRevision()
    {
        int revision = GetRevisionFromFile();
        return revision;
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
