/*
 * Row record for a ball's speed, size, rotation and sprite name.
 */
using UnityEngine;


public class CSVBallInfo
{
	public int key;
    public float speed;
    public int size;
    public int rotation;
    public string ballSpriteName = string.Empty;
}
