/*
 * Copies the Player's walking flag into the Animator's IsWalking bool every frame.
 * RequireComponent makes sure the Animator is on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class PlayerAnimator : MonoBehaviour
{
    /// <summary>
    /// This must match the bool parameter name in the animator controller.
    /// </summary>
    private const string IS_WALKING = "IsWalking";


    [SerializeField] private Player player;

    private Animator animator;


    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        animator.SetBool(IS_WALKING, player.IsWalking());
    }
}
