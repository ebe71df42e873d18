/// <summary>
/// The device's country code, "none" while unknown.
/// </summary>
public class GeoData
{
	static GeoData m_inst = null;
	public static GeoData Inst
	{
		get
		{
			if (m_inst == null) m_inst = new GeoData();
			return m_inst;
		}
	}

	public string countryCode = "none";
}
