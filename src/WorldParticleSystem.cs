/*
 * Each time the player reports a position update, moves this object to the fixed x and y offsets
 * and to the player's z plus the z offset.
 */
using UnityEngine;

public class WorldParticleSystem : MonoBehaviour
{
    public PlayerZYController playerZYController;
    public Vector3 positionOffset = new Vector3(0, 0, 0);

    void Awake() {
        playerZYController.OnPlayerDidUpdatePositionDelegate += (player) =>
        {
            this.gameObject.transform.position = new Vector3(positionOffset.x, positionOffset.y, player.transform.position.z + positionOffset.z);
        };
    }
}
