using System;
using System.Collections.Generic;

/// <summary>
/// A kind of customer. An empty preferredRecipeIds list means the customer orders anything.
/// Global: NpcAgent imports no KitchenRivals namespace.
/// </summary>
public sealed class CustomerArchetype
{
    public string id, displayName;
    public int budget;
    public float patienceMultiplier, valueSensitivity, atmospherePreference, predictability;
    public List<string> likedTags = new List<string>(), dislikedTags = new List<string>(), preferredRecipeIds = new List<string>();

    /// <summary>Repeats the asset's Min and Range limits; an empty favourites list is allowed.</summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(id) || budget < 0 || patienceMultiplier < 0.25f || patienceMultiplier > 3f ||
            valueSensitivity < 0f || valueSensitivity > 1f || atmospherePreference < 0f || atmospherePreference > 1f ||
            predictability < 0f || predictability > 1f || likedTags == null || dislikedTags == null || preferredRecipeIds == null)
            throw new InvalidOperationException(id + ": invalid customer archetype.");
    }
}
