/*
 * Checks shared constants and helpers. It covers packet header byte coding, a SecurityPlayerPrefs
 * round trip through the data folder, the Elo grade edges set by the grade reward table, and that
 * every string key the code names has localized text.
 */
using UnityEngine;
using Xunit;

public class ConstTests
{
	[Fact]
	public void PacketTypeBytesDecodeToWhatWasEncodedAndHeaderTypeZeroKeepsThem()
	{
		// Under each of these header types, every byte value must encode to a byte and decode back
		// to itself. Type 0 must also leave the byte unchanged.
		foreach (int headerType in new[] { 0, 1, 0x5A, 255 })
		{
			for (int b = 0; b < 256; b++)
			{
				int encoded = PacketHeaderConverter.EncodeHeader(headerType, b);
				Assert.InRange(encoded, 0, 255);
				Assert.Equal(b, PacketHeaderConverter.DecodeHeader(headerType, encoded));
				if (headerType == 0) Assert.Equal(b, encoded);
			}
		}
	}

	[Fact]
	public void SavedPrefsSurviveAReloadOfTheDataFolderAndMissingKeysGiveTheDefault()
	{
		Engine.Reset();
		SecurityPlayerPrefs.SetInt("PVP_EloNum", 1234);
		SecurityPlayerPrefs.SetString("Language", "Korean");
		SecurityPlayerPrefs.Save();

		string dir = Application.persistentDataPath;
		Engine.Reset();
		Assert.False(SecurityPlayerPrefs.HasKey("Language"));
		Application.persistentDataPath = dir;	// reads the saved file again

		Assert.Equal(1234, SecurityPlayerPrefs.GetInt("PVP_EloNum", 0));
		Assert.Equal("Korean", SecurityPlayerPrefs.GetString("Language", string.Empty));
		Assert.True(SecurityPlayerPrefs.HasKey("Language"));
		// A key that was never saved must be absent, and GetInt must return the default passed in.
		Assert.False(SecurityPlayerPrefs.HasKey("PVP_WinCount"));
		Assert.Equal(7, SecurityPlayerPrefs.GetInt("PVP_WinCount", 7));
	}

	[Fact]
	public void EloGradeStartsAtEachGradesMinimumAndTheTopRatingIsMaster3()
	{
		Engine.Reset();
		CSVManager.Inst.Load();
		var grades = CSVManager.Inst.gradeRewardInfo;
		Assert.Equal((int)Const.EloGrade.Max, grades.Count);

		// Rating 0 falls in the first grade.
		Assert.Equal((Const.EloGrade)0, Const.Inst.GetEloGrade(0));
		for (int i = 1; i < grades.Count; i++)
		{
			// Each grade begins exactly at its row's eloMin: eloMin gives grade i, and one point
			// below it gives grade i - 1.
			Assert.Equal((Const.EloGrade)i, Const.Inst.GetEloGrade(grades[i].eloMin));
			Assert.Equal((Const.EloGrade)(i - 1), Const.Inst.GetEloGrade(grades[i].eloMin - 1));
		}
		// Even the top row's eloMax must still give Master3.
		Assert.Equal(Const.EloGrade.Master3, Const.Inst.GetEloGrade(grades[grades.Count - 1].eloMax));
	}

	[Fact]
	public void EveryKeyTheCodeNamesHasTextInTheStringTable()
	{
		Engine.Reset();
		// Two keys are built from numbers, next to every constant field of the three key classes,
		// whether the field holds an int index or a string. A lookup that returns the key itself
		// counts as missing text.
		var keys = new System.Collections.Generic.List<string> { Const.StringKey(98), Const.StringKey(500) };
		foreach (System.Type type in new[] { typeof(StringKey), typeof(Const.Index), typeof(Const.StringIndex) })
		{
			foreach (var field in type.GetFields())
			{
				object value = field.GetValue(null);
				keys.Add(value is int ? Const.StringKey((int)value) : (string)value);
			}
		}
		foreach (string key in keys)
			Assert.NotEqual(key, ExLocalization.Instance.GetString(key));
	}
}
