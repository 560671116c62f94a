/*
 * Builds 128x128 ARGB textures for book models by bilinear sampling of a source image. The front
 * cover keeps the leftmost 21 columns as a spine and stretches the image over the other 107
 * columns. The back cover copies the shared side texture from AppManager and fills the rest from
 * the source's left-edge column. Both call Apply without mipmaps before returning.
 */
using System;
using UnityEngine;

[Serializable]
public class BookCoverCreate : MonoBehaviour
{
    public static Texture2D CreateFrontCoverFromImage(Texture2D front)
    {
        var frontTex = new Texture2D(128, 128, TextureFormat.ARGB32, false);
        // Spine width in columns: x = 21 samples u = 0 and x = 127 samples u = 106/107 ≈ 0.99.
        int _cover_width = 21;
        Color side_color = new Color(0.67f, 0.67f, 0.67f); //为了解决奇怪的颜色偏差问题

        for (int x = 0; x < 128; ++x)
        {
            for (int y = 0; y < 128; ++y)
            {
                Color c = new Color();

                if (x < _cover_width)
                {
                    // Columns 0 and 20 are flat grey spine edges. Columns 1 to 19 repeat the
                    // image's left-edge colour for each row.
                    if (x == _cover_width - 1 || x == 0)
                        c = side_color;
                    else
                        c = front.GetPixelBilinear(0, (float) y/128);
                }
                else
                {
                    c = front.GetPixelBilinear((float) (x - _cover_width)/(128 - _cover_width), (float) y/128);
                }
                frontTex.SetPixel(x, y, c);
            }
        }
        frontTex.Apply(false, false);

        return frontTex;
    }

    public static Texture2D CreateBackCoverFromFrontImage(Texture2D front)
    {
        var backTex = new Texture2D(128, 128, TextureFormat.ARGB32, false);

        Texture2D coverLeft = AppManager.instance.bookSideTexture;

        // Copied at the origin, so the side texture must fit inside 128x128 and be readable for
        // GetPixels.
        backTex.SetPixels(0, 0, coverLeft.width, coverLeft.height, coverLeft.GetPixels());

        float c = 128 - coverLeft.width;

        // Each remaining column copies the front image's left-edge column. For a 40-wide side
        // texture, that fills columns 40 to 127.
        for (int x = 0; x < c; x++)
        {
            for (int y = 0; y < 128; y++)
            {
                Color p = front.GetPixelBilinear(0, (float) y/128);
                backTex.SetPixel(x + coverLeft.width, y, p);
            }
        }

        backTex.Apply(false, false);

        return backTex;
    }

    public virtual void Main()
    {
    }
}
