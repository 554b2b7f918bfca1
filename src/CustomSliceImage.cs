/*
 * A UI Image that draws bordered sprites as a 3×3 grid whose middle cell has a fixed size, set by
 * size and centred in the rect, instead of a centre that stretches. The outer grid lines come from
 * the sprite padding and the inner ones from size. The UV grid uses the sprite's outer and inner
 * UVs, and each cell becomes one quad. Sprites without a border use Image's normal mesh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;

public class CustomSliceImage : Image {
    /// <summary>
    /// Shared by every instance and overwritten on each mesh build, these hold the four grid-line
    /// positions per axis for vertices and UVs.
    /// </summary>
    private static readonly Vector2[] s_VertScratch = new Vector2[4];
    private static readonly Vector2[] s_UVScratch = new Vector2[4];
    /// <summary>
    /// Size of the centre cell in sprite pixels; it is divided by pixelsPerUnit before use.
    /// </summary>
    public Vector2 size = new Vector2(144, 144);
    
    protected override void OnPopulateMesh(VertexHelper vertextHelper)
    {
             if (!hasBorder) {
             base.OnPopulateMesh (vertextHelper);
             return;
         }
         GenerateSlicedSprite(vertextHelper);
    }

    private void GenerateSlicedSprite(VertexHelper vertextHelper) {
        Vector4 outer;
            Vector4 inner;
            Vector4 padding;
            Vector4 border;

            if (overrideSprite != null)
            {
                outer = DataUtility.GetOuterUV(overrideSprite);
                inner = DataUtility.GetInnerUV(overrideSprite);
                padding = DataUtility.GetPadding(overrideSprite);
                border = overrideSprite.border;
            }
            else
            {
                outer = Vector4.zero;
                inner = Vector4.zero;
                padding = Vector4.zero;
                border = Vector4.zero;
            }

            var rect = GetPixelAdjustedRect();
            border = GetAdjustedBorders(border / pixelsPerUnit, rect);
        padding = padding / pixelsPerUnit;

        // For example, a 300×200 rect with size 144×144 and pixelsPerUnit 1 puts the inner lines
        // at x 78 and 222 and at y 28 and 172, before the rect offset is added, which leaves a
        // 144×144 centre.
        var scaledSize = size / pixelsPerUnit;

            s_VertScratch[0] = new Vector2(padding.x, padding.y);
            s_VertScratch[3] = new Vector2(rect.width - padding.z, rect.height - padding.w);

        s_VertScratch[1].x = (rect.width - scaledSize.x) / 2;
        s_VertScratch[1].y = (rect.height - scaledSize.y) / 2;
        s_VertScratch[2].x = rect.width / 2 + scaledSize.x / 2;
        s_VertScratch[2].y = rect.height / 2 + scaledSize.y / 2;

        // The lines were computed from the rect's lower-left corner; adding rect.x and rect.y
        // moves them into the graphic's local space, where the pivot sets the origin.
        for (var i = 0; i < 4; ++i)
            {
                s_VertScratch[i].x += rect.x;
                s_VertScratch[i].y += rect.y;
            }

            // The UV lines mirror the vertex grid: outer UVs at the edges and the sprite's inner
            // UVs at the middle lines, so the centre cell samples the sprite's inner region.
            s_UVScratch[0] = new Vector2(outer.x, outer.y);
            s_UVScratch[1] = new Vector2(inner.x, inner.y);
            s_UVScratch[2] = new Vector2(inner.z, inner.w);
            s_UVScratch[3] = new Vector2(outer.z, outer.w);

        vertextHelper.Clear();

        // i walks the columns and j the rows; cell (1,1) is the centre and is skipped when
        // fillCenter is off.
        for (int i = 0; i < 3; ++i)
            {
                int next = i + 1;
                for (int j = 0; j < 3; ++j)
                {
                    if (!fillCenter && i == 1 && j == 1)
                        continue;

                    int nextJ = j + 1;
                    AddQuad(vertextHelper,
                        new Vector2(s_VertScratch[i].x, s_VertScratch[j].y),
                        new Vector2(s_VertScratch[next].x, s_VertScratch[nextJ].y),
                        color,
                        new Vector2(s_UVScratch[i].x, s_UVScratch[j].y),
                        new Vector2(s_UVScratch[next].x, s_UVScratch[nextJ].y));
                }
            }
    }

    /// <summary>
    /// Shrinks opposite borders in proportion when together they exceed the rect on that axis; with
    /// width 50, left 40 and right 60, both are scaled by 0.5 to 20 and 30. The zero check avoids a
    /// division by zero.
    /// </summary>
    private Vector4 GetAdjustedBorders(Vector4 border, Rect rect)
        {
            for (int i = 0; i <= 1; i++)
            {
                float combinedBorders = border[i] + border[i + 2];
                if (rect.size[i] < combinedBorders && combinedBorders != 0)
                {
                    float borderScaleRatio = rect.size[i] / combinedBorders;
                    border[i] *= borderScaleRatio;
                    border[i + 2] *= borderScaleRatio;
                }
            }
            return border;
        }

    /// <summary>
    /// Adds the four corners clockwise from bottom-left, each with its matching UV corner, then two
    /// triangles (0,1,2) and (2,3,0) that cover the quad.
    /// </summary>
    void AddQuad(VertexHelper vertextHelper, Vector2 posMin, Vector2 posMax, Color color, Vector2 uvMin, Vector2 uvMax)
         {
             int startIndex = vertextHelper.currentVertCount;

             vertextHelper.AddVert(new Vector3(posMin.x, posMin.y, 0), color, new Vector2(uvMin.x, uvMin.y));
             vertextHelper.AddVert(new Vector3(posMin.x, posMax.y, 0), color, new Vector2(uvMin.x, uvMax.y));
             vertextHelper.AddVert(new Vector3(posMax.x, posMax.y, 0), color, new Vector2(uvMax.x, uvMax.y));
             vertextHelper.AddVert(new Vector3(posMax.x, posMin.y, 0), color, new Vector2(uvMax.x, uvMin.y));

             vertextHelper.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
             vertextHelper.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
         }
}
