#define CODE

using System;
using MelmeTro;


/*
 * [item.* | mapchart()]

Returns a Google Map Chart constructed from the item.

Input Parameters (pipe parameters must be enclosed in quotes)
  Name  Type    Default      Required  Description
  region string  "usa"           yes       The region of the maps.
    Valid values are: "africa" asia europe middle_east south_america usa world
  width string   "440"            no       The width of the chart.
  height string  "220"            no       The height of the chart.
  bgcolor string ""             no       The background (water) color of the map.
  startcolor string  ""             no       The color to start at.
  endcolor string  ""             no       The color to end at.
  offcolor string "FFFFFF"       no       The color to use for countries/states not colored.
  color# string                   no       The list of states or countries to be colored.

Output Type
  Graphic
 */

namespace MelmeTro.ItemFormatters
{
    /// <summary>
    /// Formatter for [item.* | mapchart()]; its inputs come from ItemGCharts.P_MAP.
    /// </summary>
    public class itemmapchart : RSBItemFormatter
    {
        public string Info()
        {
            string info = "<rsb:info title='[item.* | mapchart()]' " +
              "desc='Returns a Google Map Chart constructed from the item.'>" +
                "<ns prefix='Graphic'    name='http://www.melmetro.com/formatters/graphics' />" +
                  ItemGCharts.P_MAP +
                "</rsb:info>";
            return info;
        }
        /// <summary>
        /// The param array is not read; BuildMap reads all its settings from item attributes.
        /// </summary>
        public string FormatItem(RSBItem item, string[] param)
        {
            return ItemGCharts.BuildMap(item);
        }
    }
}
