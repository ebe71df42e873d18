/*
 * Serializable pair of colors, a line and its glow, per chapter.
 */
using System;
using UnityEngine;

[Serializable]
public struct ChapterColor
{
	public Color line;
	public Color lineGlow;
}
