/*
 * Serializable pair of colors, duration and durationOutline, editable in the Inspector.
 */
using System;
using UnityEngine;

[Serializable]
public struct BoxColor
{
	public Color duration;
	public Color durationOutline;
}
