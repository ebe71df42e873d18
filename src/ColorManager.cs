/*
 * Holds the fixed UI colours in one lazily created instance. Most colour sets are built when the
 * instance is created, as linear ramps between two colours, and callers index them directly. The
 * box and chapter colours are read through getters.
 */
using UnityEngine;

/// <summary>
/// The UI palette: grade, team, combo-step, skill-icon and box duration colours.
/// </summary>
public class ColorManager
{
	static ColorManager m_inst = null;
	public static ColorManager Inst
	{
		get
		{
			if (m_inst == null) m_inst = new ColorManager();
			return m_inst;
		}
	}

	/// <summary>
	/// Colours built here are always fully opaque.
	/// </summary>
	static Color C(float r, float g, float b) { return new Color(r, g, b, 1f); }

	/// <summary>
	/// Step i uses t = i / (count - 1), so both end colours are included. For a count of 5, t runs
	/// 0, 0.25, 0.5, 0.75 and 1.
	/// </summary>
	static Color[] Ramp(Color from, Color to, int count)
	{
		Color[] colors = new Color[count];
		for (int i = 0; i < count; i++) colors[i] = Color.Lerp(from, to, (float)i / (count - 1));
		return colors;
	}

	/// <summary>
	/// BoxColor is a struct, since its fields are assigned on an unassigned local. Callers
	/// therefore receive copies.
	/// </summary>
	static BoxColor Box(Color duration, Color outline)
	{
		BoxColor c;
		c.duration = duration;
		c.durationOutline = outline;
		return c;
	}

	// Indexed by grade (13 grades), combo step (5 steps), team and the skill icons of SkillIcon.
	public Color[] gradeColor = Ramp(C(0.8f, 0.5f, 0.3f), C(1f, 0.85f, 0.2f), (int)Const.EloGrade.Max);
	public Color[] gradeColorBg = Ramp(C(0.3f, 0.2f, 0.1f), C(0.4f, 0.3f, 0.05f), (int)Const.EloGrade.Max);
	public Color[] comboStepColor = Ramp(Color.white, C(1f, 0.3f, 0.1f), 5);
	public Color[] skillIconColor = Ramp(C(0.6f, 0.3f, 0.9f), C(1f, 0.4f, 0.2f), 10);
	/// <summary>
	/// Index 0 is the blue team and index 1 the red team. resultDiffColor below uses the same
	/// order, green then red.
	/// </summary>
	public Color[] teamColor = { C(0.2f, 0.5f, 1f), C(1f, 0.3f, 0.3f) };
	public Color[] resultDiffColor = { C(0.3f, 0.9f, 0.3f), C(1f, 0.3f, 0.3f) };
	public Color FFAColor = Color.white;
	public BoxColor boxIcedDurationOutlineColor = Box(Color.white, C(0.3f, 0.6f, 1f));

	// Indexed by Const.BoxColorType.
	BoxColor[] m_boxColor =
	{
		Box(Color.white, Color.gray), Box(Color.white, C(0.2f, 0.4f, 0.9f)), Box(Color.white, C(0.6f, 0.2f, 0.8f)),
		Box(Color.white, C(0.2f, 0.7f, 0.3f)), Box(Color.white, C(0.9f, 0.2f, 0.2f)), Box(Color.white, C(0.6f, 0.1f, 0.1f)),
	};
	/// <summary>
	/// A single chapter colour shared by every chapter, returned by GetChapterColor.
	/// </summary>
	ChapterColor m_chapterColor = new ChapterColor { line = Color.white, lineGlow = C(0.5f, 0.8f, 1f) };

	/// <summary>
	/// Returns a copy of the struct, so changing the result does not change the palette. A type
	/// past the six entries throws.
	/// </summary>
	public BoxColor GetBoxColor(Const.BoxColorType type)
	{
		return m_boxColor[(int)type];
	}

	public ChapterColor GetChapterColor()
	{
		return m_chapterColor;
	}
}
