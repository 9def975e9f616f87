using System;
using KitchenRivals.Simulation;
using UnityEngine;

// Maps the logo keys in RestaurantBranding.LogoKeys to actual images.
//
// The order below MUST match RestaurantBranding.LogoKeys. A missing entry is simply a logo with
// no picture, so a short array degrades visually instead of breaking.
[CreateAssetMenu(menuName = "Kitchen Rivals/Restaurant Logo Catalog", fileName = "RestaurantLogoCatalog")]
public sealed class RestaurantLogoCatalog : ScriptableObject
{
    /// <summary>
    /// Path under a Resources folder, without extension, as Resources.Load expects.
    /// </summary>
    public const string ResourcePath = "Branding/RestaurantLogoCatalog";
    static RestaurantLogoCatalog cached;

    [SerializeField] Texture2D[] logos = Array.Empty<Texture2D>();

    /// <summary>
    /// Caches the first successful load; a failed load returns null and is retried on the next
    /// call.
    /// </summary>
    public static RestaurantLogoCatalog Load()
    {
        if (cached == null) cached = Resources.Load<RestaurantLogoCatalog>(ResourcePath);
        return cached;
    }

    // Null when the logo has no art.
    public Texture2D Texture(string logoKey)
    {
        return Texture(RestaurantBranding.LogoIndexOf(logoKey));
    }

    /// <summary>
    /// Out-of-range indices, including the negative index an unknown key may map to, give null
    /// rather than throwing.
    /// </summary>
    public Texture2D Texture(int index)
    {
        if (logos == null || index < 0 || index >= logos.Length) return null;
        return logos[index];
    }
}
