/*
 * Gameplay input sink taking press state and drag moves as world and drag positions.
 */
using UnityEngine;
public interface IGamePlayInput
{
	void Press(bool pressOn, Vector2 worldPos, Vector2 dragPos);
	void Drag(Vector2 worldPos, Vector2 dragPos);
}
