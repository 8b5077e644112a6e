/*
 * Serializable data for a color theme: post-effect settings, background sprite and color, a
 * material, launcher sprites and a list giving a sprite and color for each cell type.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ColorSettings {
	public bool IsActive;
	public bool UseThisSetting;
	public SleekRender.SleekRenderSettings PostEffectSettings;
	public Sprite BackgroundTexture;
	public Color BackgroundColor;

	public Material Material;

	public Sprite RL_Core;
	public Sprite RL_1;
	public Sprite RL_2;
	public Sprite RL_3;

	public List<CellColorSettings> CellsSettings;	
}

[System.Serializable]
public class CellColorSettings {
	public CellType Type;
	public Sprite Sprite;
	/// <summary>
	/// White by default, so an entry with no color set still gets a neutral tint value.
	/// </summary>
	public Color Color = Color.white;
}
