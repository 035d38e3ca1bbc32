/*
 * Tints every renderer under an item prefab, teal for the charm or blue for the belt. Each
 * renderer gets new copies of its materials, so materials still shared with other prefabs keep
 * their colour.
 */
using System.Linq;
using UnityEngine;

namespace SailingProgression;

public static class TailwindVisuals
{
    public static readonly Color BeltTint = new(0.16f, 0.42f, 0.62f);
    public static readonly Color CharmTint = new(0.18f, 0.66f, 0.6f);

    public static void Apply(GameObject prefab, bool charm)
    {
        foreach (var renderer in prefab.GetComponentsInChildren<Renderer>())
            renderer.sharedMaterials = renderer.sharedMaterials
                .Select(m => new Material(m) { color = charm ? CharmTint : BeltTint }).ToArray();
    }
}
