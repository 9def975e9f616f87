/*
 * Writes the current profile's brand colour and logo texture onto the apron renderer through a
 * MaterialPropertyBlock, in Awake and whenever Apply is called again. The renderer is either the
 * assigned one or the first child MeshRenderer whose shared material has the logo property, and a
 * found renderer is cached. With no renderer it logs a warning, and with no current profile it
 * changes nothing.
 */
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using UnityEngine;

/// <summary>Paints the restaurant's brand colour and logo on the player's apron.</summary>
[DisallowMultipleComponent]
public sealed class PlayerUniformBranding : MonoBehaviour
{
    /// <summary>
    /// The shader property ids are looked up once and shared by all instances.
    /// </summary>
    private static readonly int ClothesColorId = Shader.PropertyToID("_ClothesColor");
    private static readonly int LogoTextureId = Shader.PropertyToID("_LogoTexture");

    [Tooltip("The apron renderer. Found among the children when left empty.")]
    [SerializeField] private MeshRenderer bodyRenderer;

    private MaterialPropertyBlock block;

    private void Awake()
    {
        Apply();
    }

    public void Apply()
    {
        MeshRenderer body = bodyRenderer != null ? bodyRenderer : ResolveBody();
        if (body == null)
        {
            Debug.LogWarning("[UNIFORM] No apron renderer on the player; the brand was not applied.", this);
            return;
        }

        RestaurantProfile profile = ProfileService.Current;
        if (profile == null) return;

        RestaurantBranding.EnsureDefaults(profile);
        // One block is created and then reused on later Apply calls.
        block ??= new MaterialPropertyBlock();

        // Reading the renderer's existing block first keeps its other overrides, so only the
        // colour and logo are changed.
        body.GetPropertyBlock(block);
        block.SetColor(ClothesColorId, RestaurantBranding.Color(profile.BrandColorKey));

        RestaurantLogoCatalog catalog = RestaurantLogoCatalog.Load();
        Texture2D logo = catalog != null ? catalog.Texture(profile.BrandLogoKey) : null;
        // With no logo, whatever texture the block already held stays in place.
        if (logo != null)
        {
            block.SetTexture(LogoTextureId, logo);
        }

        body.SetPropertyBlock(block);
    }

    // The apron is the renderer whose material takes a logo.
    private MeshRenderer ResolveBody()
    {
        // Inactive children are searched too, because of the true argument.
        foreach (MeshRenderer candidate in GetComponentsInChildren<MeshRenderer>(true))
        {
            Material material = candidate.sharedMaterial;
            if (material != null && material.HasProperty(LogoTextureId))
            {
                // Caching the match means later Apply calls skip this search.
                bodyRenderer = candidate;
                return candidate;
            }
        }

        return null;
    }
}
