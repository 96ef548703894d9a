/*
 * Each frame, finds where a target RectTransform sits inside an overlay rect and passes that area,
 * padded and normalised to 0..1, to the Image's material as "_HoleRect" with a "_Feather" value.
 * Awake gives the Image its own material copy, so these per-frame property writes stay on this
 * overlay and do not change the shared material asset.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HoleOverlayMaterialController : MonoBehaviour
{
    public RectTransform overlayRoot;          // parent canvas/rect
    public RectTransform holeTarget;           // element to reveal
    /// <summary>
    /// Padding is added on each side, in overlayRoot's local units.
    /// </summary>
    public Vector2 holePadding = new Vector2(12, 12);
    [Range(0.0f, 0.05f)] public float feather = 0.01f;

    Image img;
    Material runtimeMat;

    static readonly int HoleRectId = Shader.PropertyToID("_HoleRect");
    static readonly int FeatherId  = Shader.PropertyToID("_Feather");

    void Awake()
    {
        img = GetComponent<Image>();
        runtimeMat = Instantiate(img.material); // make per-instance material
        img.material = runtimeMat;
    }

    void OnDestroy()
    {
        // The per-instance copy goes with its overlay.
        if (runtimeMat) Destroy(runtimeMat);
    }

    void LateUpdate()
    {
        if (!overlayRoot || !runtimeMat) return;
        // With no target, a fixed rect whose coordinates are all negative is written, outside the
        // 0..1 range produced below.
        if (!holeTarget) { runtimeMat.SetVector(HoleRectId, new Vector4(-1,-1,-0.5f,-0.5f)); return; }

        // world corners of target
        Vector3[] wc = new Vector3[4];
        holeTarget.GetWorldCorners(wc); // order: BL, TL, TR, BR

        // Only the bottom-left and top-right corners are needed to span an axis-aligned rect.
        Vector2 bl = WorldToLocal(overlayRoot, wc[0]);
        Vector2 tr = WorldToLocal(overlayRoot, wc[2]);

        // pad
        bl -= holePadding;
        tr += holePadding;

        // convert local to 0..1 within overlayRoot rect
        Rect r = overlayRoot.rect;
        // InverseLerp clamps to 0..1. For example, with xMin -400, xMax 400 and bl.x -100, x0 =
        // 300/800 = 0.375. A padded edge past the overlay bounds is clamped to 0 or 1.
        float x0 = Mathf.InverseLerp(r.xMin, r.xMax, bl.x);
        float y0 = Mathf.InverseLerp(r.yMin, r.yMax, bl.y);
        float x1 = Mathf.InverseLerp(r.xMin, r.xMax, tr.x);
        float y1 = Mathf.InverseLerp(r.yMin, r.yMax, tr.y);

        runtimeMat.SetVector(HoleRectId, new Vector4(x0, y0, x1, y1));
        runtimeMat.SetFloat(FeatherId, feather);
    }

    /// <summary>
    /// With a null camera, Unity treats world positions as screen pixels, as in a Screen Space
    /// Overlay canvas.
    /// </summary>
    static Vector2 WorldToLocal(RectTransform parent, Vector3 worldPos)
    {
        // screen -> local in parent
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(null, worldPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPos, null, out var local);
        return local;
    }
}
