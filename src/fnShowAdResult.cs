/// <summary>
/// Outcome of showing an ad, passed with an error message to OnVideoAdPlayEnd callbacks.
/// </summary>
public enum ShowAdResult
{
	ShowOk,
	ShowFail,
	Closed
}

public delegate void OnVideoAdPlayEnd(ShowAdResult ret, string errMsg);
