/// <summary>
/// Accepts only a held plate, passes it along with this counter to DeliveryManager.Instance, then
/// destroys the plate.
/// </summary>
public class DeliveryCounter : BaseCounter
{
    public override void Interact(Player player)
    {
        if (player.HasKitchenObject() && player.GetKitchenObject().TryGetPlate(out PlateKitchenObject plateKitchenObject))
        {
            DeliveryManager.Instance.DeliverRecipe(plateKitchenObject, this);
            player.GetKitchenObject().DestroySelf();
        }
    }
}
