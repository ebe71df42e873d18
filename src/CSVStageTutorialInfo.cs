/*
 * Keeps one tutorial step: stage number, game turn, and a float length and angle.
 */
using UnityEngine;

public class CSVStageTutorialInfo
{
    public int      stageNum    = 0;
    public int      gameTurn    = 0;

    public float    length      = 0f;
    public float    angle       = 0f;
}
