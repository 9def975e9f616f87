/*
 * Asset pairing a stove input with its fried output and the frying time limit.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StoveRecipeSO", menuName = "Scriptable Objects/StoveRecipeSO")]
public class StoveRecipeSO : ScriptableObject
{
    public KitchenObjectSO input;
    public KitchenObjectSO output;
    public float fryingTimerMax;
}
