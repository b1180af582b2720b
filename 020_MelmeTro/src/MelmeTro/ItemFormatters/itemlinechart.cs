#define CODE

using System;
using MelmeTro;


/*
 * 
[item.* | linechart()]

Returns a Google Line Chart constructed from the item.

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

Output Type
  Graphic

  */

namespace MelmeTro.ItemFormatters
{
    /// <summary>
    /// Formatter for [item.* | linechart()]; plots the x values with no y series.
    /// </summary>
    public class itemlinechart : RSBItemFormatter
    {
        /// <summary>
        /// Describes the inputs for the host; FormatItem does not read it.
        /// </summary>
        public string Info()
        {
            string info = "<rsb:info title='[item.* | linechart()]' " +
      "desc='Returns a Google Line Chart constructed from the item.'>" +
        "<ns prefix='Graphic'    name='http://www.melmetro.com/formatters/graphics' />" +
       "<input name='x#' desc='The X values for the chart.' required=true />" +
        "<input name='labelyleft#' desc='The labels for the left y axis.' />" +
        "<input name='labelyright#' desc='The labels for the right y axis.' />" +
        "<input name='labelxtop#' desc='The labels for the top x axis.' />" +
        "<input name='label#' desc='The labels for the bottom x axis, or in the case of a pie chart, " +
          "the pie chart labels.' />" +
       "<input name='title' desc='The title of the chart.' default='' />" +
        "<input name='width' desc='The width of the chart.' default='' />" +
        "<input name='height' desc='The height of the chart.' default='' />" +
        "<input name='scalemin' desc='The minimum value for data scaling  If this is used a scalemax " +
            "must also be defined.' />" +
        "<input name='scalemax' desc='The maximum value for data scaling.  If this is used a scalemin " +
            "must also be defined.' />" +
        "</rsb:info>";
            return info;
        }
        /// <summary>
        /// The param array is not read; settings come from item attributes.
        /// </summary>
        public string FormatItem(RSBItem item, string[] param)
        {
            return  ItemGCharts.BuildChart(ItemGCharts.CHART_LINE, item, false);
        }

        internal static bool IsMatchSuccess<T0>(T0 group, int key, char check) where T0 : System.Text.RegularExpressions.Group
        {
            return group.Success;
        }
    }
}
