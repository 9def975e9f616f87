/*
 * Defines a customer type as an editor asset, plus the look data used to dress its NPC.
 * ToDefinition copies the tuning values and tag lists into a CustomerArchetype and turns each
 * recipe asset reference into its StableId string. ValidateDefinition runs the Validate of that
 * freshly built definition. The tendency and look fields are not copied into the definition.
 */
using System.Collections.Generic;
using KitchenRivals.Simulation;
using UnityEngine;

[System.Serializable]
public struct NpcLook
{
    public NpcClothingStyle clothingStyle;
    public Color skinTone;
    public Color hairColor;
    [Tooltip("Drives _BaseColor on Shader Graphs/PlayerBodyShader.")]
    public Color uniformColor;
    [Tooltip("Drives _ClothTexture (the apron layer). One individual apron texture per NpcClothingStyle.")]
    public Texture2D clothPattern;
    [Tooltip("Drives _LogoTexture (small chest emblem).")]
    public Texture2D chestLogo;
    [Tooltip("Toggles the head/Hat primitives. Only some of the crowd wears one.")]
    public bool hasHat;
    [Tooltip("Drives _BaseColor on the hat primitives.")]
    public Color hatColor;
    public Vector2 clothTiling;
    public Vector2 clothOffset;
    public Vector2 logoTiling;
    public Vector2 logoOffset;
    public Vector2 logoPosition;
    public Vector2 logoSize;
    /// <summary>
    /// Height and width scales stay within 15% of the default 1.
    /// </summary>
    [Range(0.85f, 1.15f)] public float heightScale;
    [Range(0.85f, 1.15f)] public float widthScale;

    /// <summary>
    /// Gives a neutral starting look; the look field initializer uses it, so a new asset starts
    /// with these colours and a scale of 1 rather than the struct's all-zero values.
    /// </summary>
    public static NpcLook CreateDefault()
    {
        return new NpcLook
        {
            skinTone = new Color(1f, 0.82f, 0.69f),
            hairColor = new Color(0.24f, 0.17f, 0.13f),
            uniformColor = Color.white,
            hasHat = false,
            hatColor = new Color(0.22f, 0.24f, 0.28f),
            clothTiling = new Vector2(1f, 1f),
            clothOffset = new Vector2(-0.25f, 0f),
            logoTiling = new Vector2(8.68f, 8f),
            logoOffset = new Vector2(1.36f, 1f),
            logoPosition = new Vector2(0.57f, 0.54f),
            logoSize = new Vector2(0.2f, 0.2f),
            heightScale = 1f,
            widthScale = 1f
        };
    }
}

[CreateAssetMenu(menuName = "Kitchen Rivals/Customer")]
public sealed class CustomerArchetypeSO : ContentDefinitionSO
{
    [Min(0)] public int budget;
    [Range(0.25f, 3f)] public float patienceMultiplier = 1f;
    [Range(0f, 1f)] public float valueSensitivity = 0.5f;
    [Range(0f, 1f)] public float atmospherePreference = 0.5f;
    public List<string> likedTags = new List<string>();
    public List<string> dislikedTags = new List<string>();

    [Header("Tendency")]
    public NpcTendency tendency = NpcTendency.Neutral;
    [Tooltip("1 = repeats the same favourites and holds a steady patience. 0 = erratic order and patience swings.")]
    [Range(0f, 1f)]
    public float predictability = 0.5f;

    [Header("Preferences")]
    [Tooltip("The recipes this customer actually orders. An arriving NPC picks its order from this list, so it must not be empty.")]
    public List<RecipeSO> preferredRecipes = new List<RecipeSO>();

    [Header("Look (player toon style)")]
    public NpcLook look = NpcLook.CreateDefault();

    public CustomerArchetype ToDefinition()
    {
        List<string> recipeIds = new List<string>();
        // Null slots are skipped, so the id list can be shorter than preferredRecipes, and a list
        // holding only nulls yields an empty id list.
        foreach (RecipeSO recipe in preferredRecipes)
        {
            if (recipe != null)
            {
                recipeIds.Add(recipe.StableId);
            }
        }

        // The tag lists are copied into new lists, so the definition does not share list objects
        // with the asset.
        return new CustomerArchetype
        {
            id = id,
            displayName = displayName,
            budget = budget,
            patienceMultiplier = patienceMultiplier,
            valueSensitivity = valueSensitivity,
            atmospherePreference = atmospherePreference,
            likedTags = new List<string>(likedTags),
            dislikedTags = new List<string>(dislikedTags),
            predictability = predictability,
            preferredRecipeIds = recipeIds
        };
    }

    public override void ValidateDefinition()
    {
        // A new definition is built on each call, so the check sees the asset's current field
        // values.
        ToDefinition().Validate();
    }
}
