// Glue for the ZXing.Net 0.16.11 package (working replacement): the Unity build of ZXing has a non-generic BarcodeWriter whose
// Write(string) returns Color32[] pixels for Texture2D.SetPixels32; the net10 package lacks it. This one
// hands the encoding on to the package's BarcodeWriter<T> and renders the bit matrix to Color32 pixels,
// black for a set module and white otherwise, bottom row first as Unity textures are laid out.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }

        private sealed class Color32Renderer : IBarcodeRenderer<Color32[]>
        {
            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content)
            {
                return Render(matrix, format, content, null);
            }

            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
            {
                int width = matrix.Width;
                int height = matrix.Height;
                Color32 black = new Color32(0, 0, 0, 255);
                Color32 white = new Color32(255, 255, 255, 255);
                Color32[] pixels = new Color32[width * height];
                for (int y = 0; y < height; y++)
                {
                    int row = (height - 1 - y) * width;
                    for (int x = 0; x < width; x++)
                    {
                        pixels[row + x] = matrix[x, y] ? black : white;
                    }
                }
                return pixels;
            }
        }
    }
}
