#define CODE

using System;
using MelmeTro;


/*
 * 
[item.* | scatterchart()]

Returns a Google Scatter Chart constructed from the item.

Input Parameters (pipe parameters must be enclosed in quotes)
  Name  Type    Default  Required  Description
  x     string            yes       The X values for the chart.
  y     string            yes       The Y values for the chart.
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

Output Type
  Graphic

  */

namespace MelmeTro.ItemFormatters
{
  /// <summary>
  /// Formatter for [item.* | scatterchart()]; it needs both x and y series.
  /// </summary>
  public class itemscatterchart: RSBItemFormatter
    {
        public string Info()
        {
            // Adds P_Y to the shared inputs because this chart reads a y series.
            string info = "<rsb:info title='[item.* | scatterchart()]' " +
      "desc='Returns a Google Scatter Chart constructed from the item.'>" +
        "<ns prefix='Graphic'    name='http://www.melmetro.com/formatters/graphics' />" +
       ItemGCharts.P_GLOBALS + ItemGCharts.P_Y +
        "</rsb:info>";
            return info;
        }
        /// <summary>
        /// Throws when y is empty, because BuildChart is called with useY true.
        /// </summary>
        public string FormatItem(RSBItem item, string[] param)
        {
            // building the Y axis makes this a coordinate plane
            return ItemGCharts.BuildChart(ItemGCharts.CHART_SCAT, item, true);
        }
    }
}
