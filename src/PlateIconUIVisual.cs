/*
 * Mirrors a plate's ingredients as icons: each time an ingredient is added, every icon except the
 * hidden template is destroyed and one activated clone is made per item in the plate's list.
 */
using UnityEngine;

public class PlateIconUIVisual : MonoBehaviour
{
    [SerializeField] private PlateKitchenObject plateKitchenObject;
    [SerializeField] private Transform iconTemplate;

    private void Awake()
    {
        // Hidden so it never shows as an icon; clones are activated explicitly.
        iconTemplate.gameObject.SetActive(false);
    }

    private void Start()
    {
        plateKitchenObject.OnIngredientAdded += PlateKitchenObject_OnIngredientAdded;
    }

    private void PlateKitchenObject_OnIngredientAdded(object sender, PlateKitchenObject.OnIngredientAddedEventArgs e)
    {
        UpdateVisual();
    }

    private void UpdateVisual()
    {
        // The collection is this component's own transform; the loop visits each child.
        foreach(Transform child in transform)
        {
            if (child == iconTemplate) continue;
            // Destroyed icons linger until frame end but are already replaced by the new set
            // below.
            Destroy(child.gameObject);
        }

        foreach(KitchenObjectSO kitchenObjectSO in plateKitchenObject.GetKitchenObjectSOsList())
        {
            Transform iconTransform = Instantiate(iconTemplate, transform);
            iconTransform.gameObject.SetActive(true);
            iconTransform.GetComponent<PlateIconSingleUIVisual>().SetKitchenObjectSO(kitchenObjectSO);
        }
    }
}
