/*
 * Collects one label and one data value per feed item and draws a pie chart when the feed ends.
 * FeedStart loads and checks the chart settings through the inherited GchartCommon members.
 * FormatItem appends to the label list and to a single data series. FeedEnd passes the gathered
 * values to BuildChart, and its result is the only output, since FeedStart and FormatItem return
 * empty strings.
 */
using System;
using MelmeTro;

namespace MelmeTro.FeedFormatters
{
    public class googlepiechart : GchartCommon, GalveMexFormatter
    {
        private const string OP_NAME = "googlepiechart";


        public string Info() {
            return  "<rsb:info desc='Formats a feed as a pie chart using the Google charting API.'>"
          + "<ns prefix='Chart'          name='http://www.melmetro.com/ns?GChartFormatter/v1'/>"
          + "<input name='dataattr'           desc='The feed attribute to use for data.' required='true' />"
          + "<input name='labelattr'          desc='The feed attribute to use for X axis labels.' required='true' />"
          + "<input name='labelyleft#'        desc='The labels for the left Y axis.' />"
          + "<input name='labelyright#'       desc='The labels for the right Y axis.' />"
          + "<input name='labelxtop#'         desc='The labels for the top X axis.' />"
          + "<input name='legend#'            desc='The chart legend for each data stream.' />"
          + "<input name='legendpos'     desc='The position of the chart legend (TOP,BOTTOM,LEFT,RIGHT). Default is RIGHT.' values='RIGHT,LEFT,TOP,BOTTOM' default='RIGHT' />"
          + "<input name='legendorient'  desc='The orientation of the chart legend (VERTICAL,HORIZONTAL). Default is VERTICAL.' values='VERTICAL,HORIZONTAL' default='VERTICAL' />"
          + "<input name='fill'               desc='The The fill colors, linear gradient or linear stripes. See the Google charts documentation for details.' />"
          + "<input name='title'         desc='The title of the chart.' />"
          + "<input name='titlecolor'    desc='The color for the title of the chart.' />"
          + "<input name='titlesize'     desc='The font size for the title of the chart.' />"
          + "<input name='width'              desc='The width of the chart.' default='600' />"
          + "<input name='height'             desc='The height of the chart.' default='400' />"
          + "<output                                        desc='Image tag for the chart as configured with the input parameters.' />"
          + "</rsb:info>";

        }

        public string FeedStart(RSBItem metaItem, string[] param)
        {
            GetParameters(metaItem, param);

            // An empty data attribute list or an empty label attribute stops the feed with an
            // RSBException before any item is read.
            if (_dataAttr.CountItems() == 0)
            {
                throw new RSBException("googlepiechart formatter", "dataAttr is required.");
            }

            if (Formattersu.FormatterUtil.IsNullOrEmpty(_labelAttr))
                throw new RSBException("googlepiechart formatter", "labelAttr is required.");

            CheckValues(PARAM_LEGENDORIENTATION, _legendOrientation, "VERTICAL,HORIZONTAL", OP_NAME);
            CheckValues(PARAM_LEGENDPOSITION, _legendPosition, VALUES_LEGENDPOSITION, OP_NAME);
            CheckValues(PARAM_ORIENTATION, _legendOrientation, "VERTICAL,HORIZONTAL", OP_NAME);
            // Any exception from converting width and height, or from setting the title, is
            // swallowed, leaving the base fields as they were.
            try
            {
                width = Formattersu.FormatterUtil.IntToText(_width);
                height = Formattersu.FormatterUtil.IntToText(_height);
                title = _chartTitle;
            }
            catch (Exception)
            {
            }

            return "";
        }

        public string FormatItem(RSBItem item)
        {
            label.Add(item.GetAttr(_labelAttr));

            // The single series is created on the first item, and every later item appends to that
            // same list at index 0.
            if (dataPoints.CountItems() == 0)
            {
                dataPoints.Add(new Formattersu.JsonArrayList());
            }
            // Only the first entry of the data attribute list is used; its name passes through
            // ExpressionParser.ToStringValue before the lookup. Labels and values are appended in
            // step, so the nth label matches the nth value.
            GetDataPoint(0).Add(item.GetAttr(Formattersu.ExpressionParser.ToStringValue<object>(_dataAttr.ReadItem(0), 'E', '\u001C')));

            return "";
        }

        public string FeedEnd()
        {
            String chart;
            // CHART_PIE3D is used when _3dEnable is set; otherwise the type code "p" is passed.
            if (_3dEnable)
                chart = BuildChart(CHART_PIE3D, false);
            else
                chart = BuildChart("p", false);

            return chart;
        }

    }
}
