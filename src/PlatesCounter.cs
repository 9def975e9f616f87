/*
 * Counts plates that become available over time, up to a cap, and hands one to a player with empty
 * hands; the two events announce each gain and each hand-out.
 */
using System;
using UnityEngine;

public class PlatesCounter : BaseCounter
{

    public event EventHandler OnPlateSpawn;
    public event EventHandler OnPlateFetched;

    [SerializeField] private float spawnPlatesTimerMax = 4f;
    [SerializeField] private int platesSpawnedAmountMax = 4;

    [SerializeField] private KitchenObjectSO plateKitchenObjectSO;
    private float spawnPlatesTimer = 0f;
    private int platesSpawnedAmount = 0;

    private void Update()
    {
        spawnPlatesTimer += Time.deltaTime;

        if (spawnPlatesTimer > spawnPlatesTimerMax) 
        { 
            // The timer restarts even when the count is at its cap, so after a plate is taken the
            // next one waits up to a full interval.
            spawnPlatesTimer = 0;

            if (platesSpawnedAmount < platesSpawnedAmountMax) 
            { 
                platesSpawnedAmount++;
                OnPlateSpawn?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public override void Interact(Player player)
    {
        if (!player.HasKitchenObject()) 
        {
            if (platesSpawnedAmount > 0) 
            {
                // The count drops before the plate is spawned on the player and before
                // OnPlateFetched fires.
                platesSpawnedAmount--;

                KitchenObject.SpawnKitchenObject(plateKitchenObjectSO, player);

                OnPlateFetched?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
