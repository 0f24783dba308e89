using System.Collections.Generic;

namespace MiotoBlazorCommon.Struct
{
    /// <summary>
    /// A display panel. dtFirstTicks, its creation time, is its id.
    /// </summary>
    public class ConfigCtPanel
    {
        public string name { get; set; } = "";
        public string fontSize { get; set; } = "16px";
        public string pollingSec { get; set; } = "-1";
        public long dtFirstTicks { get; set; }
        public List<Mac2Index> listMac2Index { get; set; } = new List<Mac2Index>();
    }
}
