/*
 * Plays a footstep through AudioManager at the player's position, at most once every
 * footstepTimerMax seconds while the Player on this object is walking.
 */
using UnityEngine;

public class PlayerSound : MonoBehaviour
{
    private Player player;
    private float footstepTimer;
    private float footstepTimerMax = .1f;

    private void Awake()
    {
        player = GetComponent<Player>();
    }

    private void Update()
    {
       // The timer keeps falling while the player is idle, so the first step after starting to
       // walk plays at once. With 0.1 s, that allows up to about ten steps per second.
       footstepTimer -= Time.deltaTime;
        if(footstepTimer < 0 && player.IsWalking())
        {
            footstepTimer = footstepTimerMax;

            AudioManager.Instance.PlayFootstepSound(player.transform.position);
        }
    }
}
