/*
 * Value pair of display text and an integer; a default instance has null text and 0.
 */
namespace EldeNo.ComplexDataTypes
{
    public struct NavOption
    {
        public string Text;
        public int Value;
    }
}
