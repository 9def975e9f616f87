/*
 * Recipe asset listing ingredient objects, name and icon, plus cost, price, cooking time,
 * difficulty and cuisine tags that are read when building a RecipeDefinition.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RecipeSO", menuName = "Kitchen Rivals/Recipe")]
public class RecipeSO : ScriptableObject
{
    public List<KitchenObjectSO> kitchenObjectSOList;
    public string recipeName;
    public Sprite icon;

    [Header("Kitchen Rivals")]
    [Min(0)] public int ingredientCost;
    [SerializeField]
    [Tooltip("Save-game identity; independent of the asset filename.")]
    string stableId;

    /// <summary>
    /// A blank or whitespace stableId falls back to the asset name, so renaming such an asset
    /// changes its id.
    /// </summary>
    public string StableId => string.IsNullOrWhiteSpace(stableId) ? name : stableId;
    public float cookingTime = 90;
    public float standardPrice = 10;
    [Range(0f, 1f)]
    public float difficulty = 0.5f;
    public List<string> cuisineTags = new List<string>();
}
