/*
 * Loads the program assembly from the path held in this test assembly's ProgramPath metadata. It
 * then checks the program's embedded built-in patterns: their exact names, their thumbnails and
 * the size of each frame once it is decompressed.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Application_Network_TestPatterns.Tests
{
    public class BuiltInPatternTests
    {
        [Fact]
        public void EveryEmbeddedPatternHasAThumbnailAndIsOneWholeUyvyFrame()
        {
            // Single fails the test if the ProgramPath key is missing or appears twice.
            var path = typeof(BuiltInPatternTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "ProgramPath").Value;
            var program = Assembly.LoadFrom(path);
            var names = program.GetManifestResourceNames();
            var patterns = names.Where(n => n.EndsWith(".yuv.gz")).OrderBy(n => n).ToList();

            // The names are sorted, so Black comes before Grey. Adding or removing a pattern means
            // changing this list.
            Assert.Equal(new[] { "Application_Network_TestPatterns.Patterns.Black.yuv.gz", "Application_Network_TestPatterns.Patterns.Grey.yuv.gz" }, patterns);
            foreach (var pattern in patterns)
            {
                Assert.Contains(pattern.Replace(".yuv.gz", ".png"), names);
                using (var frame = new MemoryStream())
                using (var gzStream = new GZipStream(program.GetManifestResourceStream(pattern), CompressionMode.Decompress))
                {
                    gzStream.CopyTo(frame);
                    // One 1920x1080 UYVY frame takes two bytes per pixel, so 1920 * 1080 * 2 =
                    // 4,147,200 bytes.
                    Assert.Equal(1920 * 1080 * 2, frame.Length);
                }
            }
        }
    }
}
