/*
 * Resolves any unassigned renderer, hat and face rig references by searching child objects by
 * name. It then pushes an NpcLook onto them: the visual root's scale, the body's colour, pattern
 * and logo, and base colours for head, hair and hat. Awake and OnValidate both resolve before
 * applying, since every apply step skips a reference that is still null. Mood calls only pass
 * through to the face rig and do nothing when none was found.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the procedural cartoon-chef NPC body. Colors, an optional cloth
/// pattern texture and an optional chest logo come from an NpcLook and are
/// applied through one MaterialPropertyBlock per renderer, never by
/// instantiating materials at runtime.
///
/// Mood is forwarded to the NpcFaceRig, either directly or from a patience value.
/// </summary>
[DisallowMultipleComponent]
public sealed class NpcVisualRig : MonoBehaviour
{
    /// <summary>
    /// Property names are turned into integer IDs once per class and reused by every SetColor,
    /// SetTexture and SetVector call below.
    /// </summary>
    private static readonly int ClothTextureId = Shader.PropertyToID("_ClothTexture");
    private static readonly int ClothTilingId = Shader.PropertyToID("_ClothTiling");
    private static readonly int ClothOffsetId = Shader.PropertyToID("_ClothOffset");
    private static readonly int ClothPositionId = Shader.PropertyToID("_ClothPosition");
    private static readonly int LogoTextureId = Shader.PropertyToID("_LogoTexture");
    private static readonly int LogoTilingId = Shader.PropertyToID("_LogoTiling");
    private static readonly int LogoOffsetId = Shader.PropertyToID("_LogoOffset");
    private static readonly int LogoPositionId = Shader.PropertyToID("_LogoPosition");
    private static readonly int LogoSizeId = Shader.PropertyToID("_LogoSize");
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

    [Header("Scene parts")]
    [Tooltip("Scales with heightScale/widthScale. Defaults to this transform.")]
    [SerializeField] private Transform visualRoot;

    [SerializeField] private MeshRenderer bodyRenderer;
    [SerializeField] private MeshRenderer headRenderer;
    [SerializeField] private MeshRenderer hairRenderer;
    [Tooltip("Root of the head/Hat primitives. Toggled per-NPC by NpcLook.hasHat.")]
    [SerializeField] private GameObject hatRoot;
    /// <summary>
    /// Index i here pairs with index i of hatBlocks. When left empty it is filled from the hat
    /// root's descendants, inactive ones included.
    /// </summary>
    [SerializeField] private MeshRenderer[] hatRenderers;
    [SerializeField] private NpcFaceRig faceRig;

    [Header("Look")]
    [SerializeField] private NpcLook look = NpcLook.CreateDefault();

    /// <summary>
    /// Created on the first apply that finds its renderer and reused afterwards, so repeated
    /// ApplyLook calls don't allocate new blocks.
    /// </summary>
    private MaterialPropertyBlock bodyBlock;
    private MaterialPropertyBlock headBlock;
    private MaterialPropertyBlock hairBlock;
    /// <summary>
    /// Grows to match hatRenderers by index; a slot whose renderer is null can remain null.
    /// </summary>
    private readonly List<MaterialPropertyBlock> hatBlocks = new List<MaterialPropertyBlock>();

    private void Awake()
    {
        ResolveMissingParts();
        ApplyLook(look);
    }

    /// <summary>
    /// Also runs on inspector edits in the editor, so look changes show without entering play mode;
    /// unlike the face rig there is no preview toggle.
    /// </summary>
    private void OnValidate()
    {
        ResolveMissingParts();
        ApplyLook(look);
    }

    /// <summary>
    /// Re-pushes the current look onto the material property blocks and the
    /// visual root transform scale.
    /// </summary>
    public void Reapply()
    {
        ApplyLook(look);
    }

    public void ApplyLook(NpcLook value)
    {
        // Stored first so a later Reapply pushes this same look again.
        look = value;

        if (visualRoot != null)
        {
            // Width drives both X and Z: widthScale 1.2 with heightScale 0.9 gives a local scale
            // of (1.2, 0.9, 1.2).
            visualRoot.localScale = new Vector3(value.widthScale, value.heightScale, value.widthScale);
        }

        ApplyBody(value);
        ApplyTint(headRenderer, ref headBlock, value.skinTone);
        ApplyTint(hairRenderer, ref hairBlock, value.hairColor);
        ApplyHat(value);
    }

    private void ApplyHat(NpcLook value)
    {
        // The root is toggled before the early return, so a hatless look hides the whole hat; the
        // hat renderers then keep whatever colour an earlier look gave them.
        if (hatRoot != null)
        {
            hatRoot.SetActive(value.hasHat);
        }
        if (!value.hasHat || hatRenderers == null)
        {
            return;
        }
        for (var i = 0; i < hatRenderers.Length; i++)
        {
            var renderer = hatRenderers[i];
            if (renderer == null)
            {
                continue;
            }
            // Pads the list so its index matches the renderer's. With three renderers where the
            // second is null, i = 0 adds one slot, i = 1 is skipped, and i = 2 adds two slots,
            // leaving slot 1 null.
            while (hatBlocks.Count <= i)
            {
                hatBlocks.Add(null);
            }
            if (hatBlocks[i] == null)
            {
                hatBlocks[i] = new MaterialPropertyBlock();
            }
            var block = hatBlocks[i];
            // Reading the current block first keeps any other properties already set on this
            // renderer; only the base colour is replaced.
            renderer.GetPropertyBlock(block);
            block.SetColor(BaseColorId, value.hatColor);
            renderer.SetPropertyBlock(block);
        }
    }

    private void ApplyBody(NpcLook value)
    {
        if (bodyRenderer == null)
        {
            return;
        }

        if (bodyBlock == null)
        {
            bodyBlock = new MaterialPropertyBlock();
        }

        // Started empty rather than read back from the renderer, so a look without a pattern or a
        // logo does not keep the ones an earlier look set.
        bodyBlock.Clear();
        bodyBlock.SetColor(BaseColorId, value.uniformColor);
        // The pattern texture is set only when present, while cloth tiling and offset are written
        // for every look.
        if (value.clothPattern != null)
        {
            bodyBlock.SetTexture(ClothTextureId, value.clothPattern);
        }
        bodyBlock.SetVector(ClothTilingId, value.clothTiling);
        bodyBlock.SetVector(ClothOffsetId, value.clothOffset);
        // Logo parameters are written only with a logo.
        if (value.chestLogo != null)
        {
            bodyBlock.SetTexture(LogoTextureId, value.chestLogo);
            bodyBlock.SetVector(LogoTilingId, value.logoTiling);
            bodyBlock.SetVector(LogoOffsetId, value.logoOffset);
            bodyBlock.SetVector(LogoPositionId, value.logoPosition);
            bodyBlock.SetVector(LogoSizeId, value.logoSize);
        }

        bodyRenderer.SetPropertyBlock(bodyBlock);
    }

    /// <summary>
    /// Takes the block by ref so a block created here is stored back in the caller's field and
    /// reused on the next call.
    /// </summary>
    private static void ApplyTint(MeshRenderer target, ref MaterialPropertyBlock block, Color tint)
    {
        if (target == null)
        {
            return;
        }
        if (block == null)
        {
            block = new MaterialPropertyBlock();
        }
        target.GetPropertyBlock(block);
        block.SetColor(BaseColorId, tint);
        target.SetPropertyBlock(block);
    }

    /// <summary>
    /// Convenience for callers that already have a normalized 0..1 remaining
    /// patience and don't want to call NpcFaceRig directly. Picks a mood through
    /// NpcFaceRig.MoodForPatience.
    /// </summary>
    public void SetMoodFromPatience(float remainingNormalized)
    {
        if (faceRig == null)
        {
            return;
        }
        // For example 0.6 falls below 0.85 but reaches 0.55, so the face rig receives Happy.
        faceRig.SetMood(NpcFaceRig.MoodForPatience(remainingNormalized));
    }

    /// <summary>
    /// Direct mood override forwarded to the face rig.
    /// </summary>
    public void SetMood(NpcMood mood)
    {
        if (faceRig != null)
        {
            faceRig.SetMood(mood);
        }
    }

    private void ResolveMissingParts()
    {
        if (visualRoot == null)
        {
            visualRoot = transform;
        }

        if (bodyRenderer == null)
        {
            bodyRenderer = FindRenderer("Body");
        }
        if (headRenderer == null)
        {
            // FindRenderer checks both names against each renderer in turn, so whichever of Skull
            // or Head comes first in child order wins, not the first name listed.
            headRenderer = FindRenderer("Skull", "Head");
        }
        if (hairRenderer == null)
        {
            hairRenderer = FindRenderer("Hair", "Cylinder");
        }
        if (faceRig == null)
        {
            faceRig = GetComponentInChildren<NpcFaceRig>(true);
        }
        if (hatRoot == null)
        {
            var found = FindTransform("Hat");
            if (found != null)
            {
                hatRoot = found.gameObject;
            }
        }
        // An empty array also triggers the search. With no hat root it stays an empty array, and
        // the next call searches again.
        if (hatRenderers == null || hatRenderers.Length == 0)
        {
            hatRenderers = hatRoot != null ? hatRoot.GetComponentsInChildren<MeshRenderer>(true) : new MeshRenderer[0];
        }
    }

    /// <summary>
    /// Returns the first renderer, in GetComponentsInChildren order and including this object's
    /// own, whose object name equals any given name; null when none matches.
    /// </summary>
    private MeshRenderer FindRenderer(params string[] names)
    {
        var renderers = GetComponentsInChildren<MeshRenderer>(true);
        foreach (var renderer in renderers)
        {
            foreach (var name in names)
            {
                if (renderer.gameObject.name == name)
                {
                    return renderer;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// First match in hierarchy order, inactive objects and this object itself included; null when
    /// none matches.
    /// </summary>
    private Transform FindTransform(string childName)
    {
        var transforms = GetComponentsInChildren<Transform>(true);
        foreach (var t in transforms)
        {
            if (t.gameObject.name == childName)
            {
                return t;
            }
        }
        return null;
    }
}
