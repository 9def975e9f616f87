/*
 * Keeps one ticket per waiting order under a container, naming each clone after its order id so
 * Refresh can match tickets to orders. Initialize hides the template, which is then cloned and
 * activated for each new order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class OrderTicketsView : MonoBehaviour
{
    [SerializeField] private Transform deliveryRequests;
    [SerializeField] private Transform deliveryRecipetemplate;

    public void Initialize()
    {
        deliveryRecipetemplate.gameObject.SetActive(false);
    }

    public void Refresh()
    {
        List<DeliveryManager.OrderPresentation> current =
            DeliveryManager.Instance.GetWaitingOrderPresentations();
        foreach (Transform child in deliveryRequests)
        {
            // Children that are the template or whose names do not parse as a Guid are left alone.
            // For example, waiting orders A and B with tickets A and C destroys C and adds B.
            if (child == deliveryRecipetemplate || !Guid.TryParse(child.name, out Guid id)) continue;
            bool stillWaiting = false;
            foreach (DeliveryManager.OrderPresentation order in current)
            {
                if (order.id == id) { stillWaiting = true; break; }
            }
            // Destroy is deferred to frame end, so removing children inside this loop does not
            // disturb the iteration.
            if (!stillWaiting) Destroy(child.gameObject);
        }
        foreach (DeliveryManager.OrderPresentation order in current)
        {
            if (deliveryRequests.Find(order.id.ToString()))
            {
                continue;
            }
            Transform ticket = Instantiate(deliveryRecipetemplate, deliveryRequests);
            ticket.name = order.id.ToString();
            ticket.gameObject.SetActive(true);
            ticket.GetComponent<DeliveryManagersingleVisual>().SetRecipeSO(
                order.recipe, order.requestTime, order.customerName, order.menuPrice,
                order.patienceSeconds);
        }
    }

    /// <summary>Removes requests when a run is reset without waiting for delayed service.</summary>
    public void Clear()
    {
        foreach (Transform child in deliveryRequests)
        {
            if (child != deliveryRecipetemplate) Destroy(child.gameObject);
        }
    }
}
