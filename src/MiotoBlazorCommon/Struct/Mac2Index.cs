namespace MiotoBlazorCommon.Struct
{
    /// <summary>
    /// A device shown on a panel, at the place its index gives.
    /// </summary>
    public class Mac2Index
    {
        public int index { get; set; }
        public long mac { get; set; }
    }
}
