// Engine stand-in: TMPro.TMP_FontAsset (a TextMesh Pro font). A blank placeholder asset: it has no glyphs, and data
// files that name a font get one placeholder per path.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
        // The font a new text starts with, as TextMesh Pro gives every new text its default font asset.
        internal static readonly TMP_FontAsset DefaultFont = new TMP_FontAsset { name = "Default" };
    }
}
