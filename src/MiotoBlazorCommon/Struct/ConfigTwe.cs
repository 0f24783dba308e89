using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MiotoBlazorCommon.Struct
{
    /// <summary>
    /// One TWE-Lite device. Ticks is the time of its last signal.
    /// </summary>
    public class ConfigTwe
    {
        public long mac { get; set; }
        public string name { get; set; } = "";
        public long Ticks { get; set; }
        public bool isNegativeLogic { get; set; }
        public string pollingSec { get; set; } = "-1";
        public List<ProductionConditions> listConditions { get; set; } = new List<ProductionConditions>();

        /// <summary>
        /// The standard-CT master as lines of 品番 TAB 標準CT TAB 取数.
        /// </summary>
        public string getConditionsTsv()
        {
            return string.Join("\n", listConditions.Select(c =>
                c.itemNumber + "\t" + c.standardCt.ToString(CultureInfo.InvariantCulture) + "\t" + c.itemsPerOperation));
        }

        /// <summary>
        /// Replaces the standard-CT master with the lines read. A left-out 取数 is 1; blank lines
        /// and lines whose 標準CT is not a number (a pasted header row) are left out.
        /// </summary>
        public void setConditionsTsv(string tsv)
        {
            var list = new List<ProductionConditions>();
            foreach (var line in (tsv ?? "").Split('\n'))
            {
                var cols = line.TrimEnd('\r').Split('\t');
                if (cols.Length < 2 || !double.TryParse(cols[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double ct))
                {
                    continue;
                }
                if (cols.Length < 3 || !int.TryParse(cols[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int items))
                {
                    items = 1;
                }
                list.Add(new ProductionConditions() { itemNumber = cols[0], standardCt = ct, itemsPerOperation = items });
            }
            listConditions = list;
        }

        /// <summary>
        /// Swaps the item with its neighbour above or below; at the top or bottom it stays.
        /// </summary>
        public void moveConditions(ProductionConditions con, bool isUp)
        {
            int i = listConditions.IndexOf(con);
            int j = isUp ? i - 1 : i + 1;
            if (i < 0 || j < 0 || j >= listConditions.Count)
            {
                return;
            }
            (listConditions[i], listConditions[j]) = (listConditions[j], listConditions[i]);
        }

        /// <summary>
        /// Copies the settings edited on the page onto the stored device.
        /// </summary>
        public static void Copy(ConfigTwe from, ConfigTwe to)
        {
            to.name = from.name;
            to.isNegativeLogic = from.isNegativeLogic;
            to.pollingSec = from.pollingSec;
            to.listConditions = from.listConditions;
        }
    }
}
