using UnityEngine;

/// <summary>
/// Stand-in for the NGUI community script RenderQueueModifier, which draws a particle or trail
/// renderer in front of or behind the widgets of target. The .NET build draws nothing, so it only
/// keeps the settings.
/// </summary>
public class RenderQueueModifier : MonoBehaviour
{
	public enum renderType { none, back }

	public GameObject target;
	public renderType type = renderType.none;
}
