/*
 * Asset pairing a cooked input with the burnt output it becomes, and the burning time limit.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StoveBurningRecipeSO", menuName = "Scriptable Objects/StoveBurningRecipeSO")]
public class StoveBurningRecipeSO : ScriptableObject
{
    public KitchenObjectSO input;
    public KitchenObjectSO output;
    public float burningTimerMax;
}
