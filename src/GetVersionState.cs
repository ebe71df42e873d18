/// <summary>
/// States of a version query; None is -1 and Waiting starts at 0.
/// </summary>
public enum GetVersionState
{
	None = -1,
	Waiting,
	Ok,
	OkBinaryUpdate,
	OkServerOff,
	Error,
}
