/*
 * Base for each editor content asset: an id, display fields, and a validation hook every subclass
 * must supply.
 */
using System;
using UnityEngine;

public abstract class ContentDefinitionSO : ScriptableObject
{
    [Tooltip("Save-game identity. Do not change after release.")]
    public string id;
    public string displayName;
    [TextArea] public string description;
    public Sprite icon;

    protected virtual void OnValidate()
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            // A blank id gets a new GUID written as 32 hex digits without dashes.
            id = Guid.NewGuid().ToString("N");
        }
    }

    public abstract void ValidateDefinition();
}
