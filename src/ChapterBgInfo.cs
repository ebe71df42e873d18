/*
 * Serializable atlas plus sprite name, locating one chapter background image.
 */
using System;

[Serializable]
public struct ChapterBgInfo
{
    public UIAtlas atlas;
    public string spriteName;
}
