using UnityEngine;

/// <summary>
/// Tunable limits for NPC agents. Kept as an asset so designers can rebalance
/// pacing without recompiling — assign an instance to the <see cref="NpcCustomerFlow"/>.
/// </summary>
[CreateAssetMenu(fileName = "NpcBehavior", menuName = "Kitchen Rivals/NPC Behavior")]
public sealed class NpcBehaviorSettings : ScriptableObject {

    /// <summary>
    /// Minimum values are enforced in the inspector only; assets edited by script can fall below
    /// them.
    /// </summary>
    [Min(0.5f)]
    public float serviceRadius = 3.5f;
    [Min(0f)]
    public float reactionSeconds = 1.25f;
    [Min(0f)]
    public float departureSeconds = 3f;
    /// <summary>
    /// At least 5 s, so agents get time to route before being given up on.
    /// </summary>
    [Min(5f)]
    public float navigationTimeout = 30f;
}
