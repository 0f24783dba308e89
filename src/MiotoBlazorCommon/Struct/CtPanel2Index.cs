/*
 * Pairs a display panel with a numeric index in the config.
 */
namespace MiotoBlazorCommon.Struct
{
    public class CtPanel2Index
    {
        public long index { get; set; }
        public ConfigCtPanel panel { get; set; }
    }
}
