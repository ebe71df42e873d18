/// <summary>
/// An int value holder (table and player values are kept in these).
/// </summary>
public class SecInt
{
	public int Data;

	public SecInt() {}
	public SecInt(int data) { Data = data; }
}
