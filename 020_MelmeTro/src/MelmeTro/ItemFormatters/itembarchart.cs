#define CODE

using System;
using MelmeTro;
using Formattersu;


/*
 * 
[item.* | barchart()]

Returns a Google Bar Chart constructed from the item.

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
  type   string          "Vertical" no The type of bar chart to print, can be either Horizontal or Vertical.

Output Type
  Graphic

  */

namespace MelmeTro.ItemFormatters
{
  /// <summary>
  /// Formatter for [item.* | barchart()]; picks horizontal or vertical stacked bars from the item's
  /// type attribute and leaves the address building to ItemGCharts.
  /// </summary>
  public class itembarchart: RSBItemFormatter
    {
        /// <summary>
        /// Describes the formatter's inputs for the host; this text has no effect on how FormatItem
        /// reads the item.
        /// </summary>
        public string Info()
        {
            string info = "<rsb:info title='[item.* | barchart()]' " +
      "desc='Returns a Google Bar Chart constructed from the item.'>" +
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
        "<input name='type' desc='The type of bar chart to print, can be either Horizontal or Vertical.' values='Vertical,Horizontal' default='Vertical' />" +
        "</rsb:info>";
            return info;
        }
        /// <summary>
        /// The param array is not read; every setting comes from item attributes.
        /// </summary>
        public string FormatItem(RSBItem item, string[] param)
        {
            // A missing or empty type falls back to Vertical, so any value other than "horizontal"
            // (in any case) yields a vertical chart.
            string type = FormatterUtil.EmptyAttr(item.GetAttr("type"), "Vertical");

            if (type.ToLower().Equals("horizontal"))
                return ItemGCharts.BuildChart(ItemGCharts.CHART_BARH, item,false);
            else
                return ItemGCharts.BuildChart(ItemGCharts.CHART_BARV, item, false);
        }
    }
}
