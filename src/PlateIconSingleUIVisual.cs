/*
 * Shows one ingredient by setting the image sprite to the object's icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlateIconSingleUIVisual : MonoBehaviour
{
    [SerializeField] private Image image;

    public void SetKitchenObjectSO(KitchenObjectSO kitchenObjectSO)
    {
        image.sprite = kitchenObjectSO.iconSprite;
    }
}
