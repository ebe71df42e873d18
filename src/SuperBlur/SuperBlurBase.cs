using System;
using UnityEngine;
namespace SuperBlur
{
    public enum BlurKernelSize
    {
        Small,
        Medium,
        Big
    }

    public enum RenderMode
    {
        Screen,     //only render to screen
        UI,         //only render to background of ugui
        OnlyUI      //only render to background of ugui, but skip render to screen
    }

    /// <summary>
    /// The constructor stores its arguments unchecked, so values outside the Range bounds are kept
    /// as given.
    /// </summary>
    public class BlurOption
    {   
        [Range(0, 1)]
        public float interpolation = 1;
        [Range(0, 4)]
        public int downsample = 1;
        [Range(1, 8)]
        public int iterations = 1;
        public BlurOption(float _interpolation, int _downsample, int _iterations)
        {
            interpolation = _interpolation;
            downsample = _downsample;
            iterations = _iterations;
        }
    }
}
