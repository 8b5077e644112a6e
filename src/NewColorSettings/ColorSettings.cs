/*
 * Serializable visual preset holding post-effect settings, a background sprite, a virus gradient
 * and an explosive cell color, switched by UseThisSetting.
 */
using System;
using UnityEngine;

namespace NewColorSettings
{
    [Serializable]
    public class ColorSettings
    {
        public bool UseThisSetting;

        [Space]
        public SleekRender.SleekRenderSettings PostEffectSettings;
        public Sprite BackgroundTexture;
        public Gradient VirusColor;
        public Color ExplosiveCellColor;
    }
}
