/*
 * Asset describing a kitchen item by its prefab, icon sprite and name.
 */
using UnityEngine;

[CreateAssetMenu()]
public class KitchenObjectSO : ScriptableObject
{
    public Transform prefab;
    public Sprite iconSprite;
    public string objectName;
}
