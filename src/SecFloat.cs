/// <summary>
/// A float value holder, the counterpart of SecInt.
/// </summary>
public class SecFloat
{
	public float Data;

	public SecFloat(float data) { Data = data; }
}
