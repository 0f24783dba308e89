namespace MiotoBlazorCommon.Struct
{
    /// <summary>
    /// One line of a device's standard-CT master: the item, its standard cycle time in seconds
    /// and the items made per signal.
    /// </summary>
    public class ProductionConditions
    {
        public string itemNumber { get; set; } = "";
        public double standardCt { get; set; }
        public int itemsPerOperation { get; set; } = 1;
    }
}
