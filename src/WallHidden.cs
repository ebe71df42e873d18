/*
 * When a collider tagged Ball enters this trigger, turns on its ball's bottom-wall collision.
 */
using UnityEngine;

public class WallHidden : MonoBehaviour
{
	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.tag == "Ball") {
			BallCollider ballCol = other.gameObject.GetComponent<BallCollider>();
			ballCol.ball.SetEnableCollisionWallBottom();
		}
	}
}
