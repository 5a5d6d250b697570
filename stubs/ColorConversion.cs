// Replacement for the maker's image-processing library, which can't be had here: the one
// conversion the window calls, 32-bit B,G,R,A pixels to UYVY 4:2:2 (BT.709, limited range) with
// each pixel's alpha in a plane of its own.
using System;
using System.Runtime.InteropServices;

namespace Processing.FXlib.CLR
{
    public static class FormatConversion
    {
        public enum eYcbcrColorSpace
        {
            eYCC_709
        }
    }

    public static class ColorConversion
    {
        public static class BGRA
        {
            // BT.709 luma weights.
            private const double Kr = 0.2126;
            private const double Kb = 0.0722;

            /// <summary>
            /// Converts width x height pixels. Each two pixels share one Cb/Cr pair, their mean;
            /// an odd last pixel keeps its own Cb and its Y, the two bytes its line has left.
            /// </summary>
            public static void UYVY_A(IntPtr src, int srcStride, IntPtr dst, int dstStride, IntPtr alphaDst, int alphaStride,
                int width, int height, FormatConversion.eYcbcrColorSpace colorSpace)
            {
                var bgra = new byte[width * 4];
                var uyvy = new byte[width * 2];
                var alpha = new byte[width];

                for (var y = 0; y < height; y++)
                {
                    Marshal.Copy(src + y * srcStride, bgra, 0, bgra.Length);

                    for (var x = 0; x < width; x += 2)
                    {
                        var first = x * 4;
                        var second = Math.Min(x + 1, width - 1) * 4;
                        var luma0 = Luma(bgra, first);
                        var luma1 = Luma(bgra, second);
                        var luma = (luma0 + luma1) / 2;
                        var blue = (bgra[first] + bgra[second]) / 2.0;
                        var red = (bgra[first + 2] + bgra[second + 2]) / 2.0;

                        uyvy[x * 2] = Limited(128 + 224 * (blue - luma) / (2 * (1 - Kb)) / 255);
                        uyvy[x * 2 + 1] = Limited(16 + 219 * luma0 / 255);
                        alpha[x] = bgra[first + 3];
                        if (x + 1 < width)
                        {
                            uyvy[x * 2 + 2] = Limited(128 + 224 * (red - luma) / (2 * (1 - Kr)) / 255);
                            uyvy[x * 2 + 3] = Limited(16 + 219 * luma1 / 255);
                            alpha[x + 1] = bgra[second + 3];
                        }
                    }

                    Marshal.Copy(uyvy, 0, dst + y * dstStride, uyvy.Length);
                    Marshal.Copy(alpha, 0, alphaDst + y * alphaStride, alpha.Length);
                }
            }

            private static double Luma(byte[] bgra, int index)
            {
                return Kr * bgra[index + 2] + (1 - Kr - Kb) * bgra[index + 1] + Kb * bgra[index];
            }

            private static byte Limited(double value)
            {
                return (byte)Math.Round(value);
            }
        }
    }
}
