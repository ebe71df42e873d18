/// <summary>
/// Row record for a chapter: its level, block art and text keys, and which game background atlas
/// index and sprite it uses.
/// </summary>
public class CSVChapterInfo
{
	public int chapterNum;
	public int level;
    public int chapterNo;
	public string blockBg;
	public string blockIcon;
	public int blockIconTextKey;
	public int blockTextKey;

	public int gameBgAtlasIdx;
	public string gameBgSpriteName;
	public int chapterBgCount;
}
