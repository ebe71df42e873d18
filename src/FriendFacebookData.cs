/// <summary>
/// Plain struct holding a friend's id and name as strings.
/// </summary>
public struct FriendFacebookData
{
	public string id;
	public string name;
}
