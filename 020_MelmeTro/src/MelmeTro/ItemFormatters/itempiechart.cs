#define CODE

using System;
using MelmeTro;
using Formattersu;


/*
 * [item.* | piechart()]

Returns a Google Pie Chart constructed from the item.

Input Parameters (pipe parameters must be enclosed in quotes)
  Name  Type    Default  Required  Description
  x     string            yes       The X values for the chart.
  labelyleft string        no       The labels for the left y axis.
  labelyright string       no       The labels for the right y axis.
  labelxtop string         no       The labels for the top x axis.
  label string             no       The labels for the bottom x axis, or in the case of 
                                    a pie chart, the pie chart labels.
  title string          ''  no       The title of the chart.
  width string           ''  no       The width of the chart.
  height string          ''  no       The height of the chart.
  scalemin string            no       The minimum value for data scaling  If this is used a scalemax
                                    must also be defined.
  scalemax string            no       The maximum value for data scaling.  If this is used a scalemin
                                    must also be defined.
  type string     "3D"      no       The type of Pie chart to print, can be either 2D or 3D.

 */

namespace MelmeTro.ItemFormatters
{
    /// <summary>
    /// Formatter for [item.* | piechart()]; chooses a 2D or 3D pie from the type attribute.
    /// </summary>
    public class itempiechart : RSBItemFormatter
    {
        public string Info()
        {
            // Reuses P_GLOBALS and adds only the type input, so shared input text is changed in
            // one place.
            string info = "<rsb:info title='[item.* | piechart()]' " +
      "desc='Returns a Google Pie Chart constructed from the item.'>" +
        "<ns prefix='Graphic'    name='http://www.melmetro.com/formatters/graphics' />" +
       ItemGCharts.P_GLOBALS +
        "<input name='type' desc='The type of Pie chart to print, can be either 2D or 3D.' values='3D,2D' default='3D' />" +
        "</rsb:info>";
            return info;
        }

        public string FormatItem(RSBItem item, string[] param)
        {
            // A missing or empty type falls back to 3D, so any value other than "2d" (in any case)
            // yields a 3D pie.
            string type = FormatterUtil.EmptyAttr(item.GetAttr("type"), "3D");

            if (type.ToLower().Equals("2d"))
                return ItemGCharts.BuildChart(ItemGCharts.CHART_PIE2D, item,false);
            else
                return ItemGCharts.BuildChart(ItemGCharts.CHART_PIE3D, item,false);
        }
    }
}
