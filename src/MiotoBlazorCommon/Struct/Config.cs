using System.Collections.Generic;

namespace MiotoBlazorCommon.Struct
{
    /// <summary>
    /// The configuration the server keeps: the TWE-Lite devices and the display panels.
    /// </summary>
    public class Config
    {
        public List<ConfigTwe> listTwe { get; set; } = new List<ConfigTwe>();
        public List<CtPanel2Index> listCtPanel2Index { get; set; } = new List<CtPanel2Index>();
    }
}
