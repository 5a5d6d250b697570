using System.Windows.Media;

namespace Application_Network_TestPatterns
{
    /// <summary>
    /// One entry of the pattern list: a built-in pattern (YuvResource is the name of its embedded
    /// .yuv.gz) or a user pattern (YuvResource is the path of its PNG file).
    /// </summary>
    public class TestPattern
    {
        public string DisplayName { get; set; }
        public string YuvResource { get; set; }
        public bool IsUserPattern { get; set; }
        public ImageSource Icon { get; set; }
    }
}
