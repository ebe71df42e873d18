/*
 * Keeps one sound row: key, volumn, loop flag, maxCount and the AudioClip; ToString prints key and
 * volumn.
 */
using UnityEngine;

[System.Serializable]
public class CSVSoundInfo
{
    public int      key     = 0;
    public float    volumn  = 0;
    public bool     loop    = false;
    public int      maxCount= 0;

    public AudioClip    clip    = null;

    public override string ToString()
    {
        return string.Format( "[CSVSystemValue: key={0}, value={1}]", key, volumn );
    }
}
