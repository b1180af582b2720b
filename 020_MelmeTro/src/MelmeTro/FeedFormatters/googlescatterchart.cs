/*
 * Gathers paired X and Y values from each feed item and emits a scatter chart when the feed ends.
 * FeedStart reads the settings through the inherited GchartCommon members and requires the X and Y
 * attributes. It also checks the optional legend and marker choices and creates two empty series.
 * FormatItem appends one X value, one Y value and one label per item. FeedEnd hands them to
 * BuildChart, whose result is the only non-empty output.
 */
using System;
using System.Drawing;
using MelmeTro;

namespace MelmeTro.FeedFormatters
{
    public class googlescatterchart : GchartCommon, GalveMexFormatter
    {
        private const string OP_NAME = "googlescatterchart";


        public string Info() {
            return  "<rsb:info desc='Formats as a scatter chart using the Google charting API.'>"
          + "<ns prefix='Chart'          name='http://www.melmetro.com/ns?GChartFormatter/v1'/>"
          + "<input name='xattr'              desc='The feed attribute to use for the X axis data.' required='true' />"
          + "<input name='yattr'              desc='The feed attribute to use for the Y axis data.' required='true' />"
          + "<input name='labelyleft#'        desc='The labels for the left Y axis.' />"
          + "<input name='labelyright#'       desc='The labels for the right Y axis.' />"
          + "<input name='labelxtop#'         desc='The labels for the top X axis.' />"
          + "<input name='legend#'            desc='The chart legend for each data stream.' />"
          + "<input name='legendpos'     desc='The position of the chart legend (TOP,BOTTOM,LEFT,RIGHT). Default is RIGHT.' values='RIGHT,LEFT,TOP,BOTTOM' default='RIGHT' />"
          + "<input name='legendorient'  desc='The orientation of the chart legend (VERTICAL,HORIZONTAL). Default is VERTICAL.' values='VERTICAL,HORIZONTAL' default='VERTICAL' />"
          + "<input name='fill'               desc='The fill colors, linear gradient or linear stripes. See the Google charts documentation for details.' />"
          + "<input name='markershape'        desc='The shape for the data point markers(a=arrow, c=cross, d=diamond, o=circle, s=square, x=x). Default is circle(o).' values='o,a,c,d,s,x' default='o' />"
          + "<input name='markersize'         desc='The size, in pixels, for the data point markers. Default is 10.' default='10'/>"
          + "<input name='markercolor'        desc='The color, in hexidecimal, for the data point markers. Default is blue (66CCCC).' default='66CCCC'/>"
          + "<input name='title'         desc='The title of the chart.' />"
          + "<input name='titlecolor'    desc='The color for the title of the chart.' />"
          + "<input name='titlesize'     desc='The font size for the title of the chart.' />"
          + "<input name='width'              desc='The width of the chart.' default='400' />"
          + "<input name='height'             desc='The height of the chart.' default='600' />"
          + "<output                                        desc='Image tag for the chart as configured with the input parameters.' />"
          + "</rsb:info>";

        }

        public string FeedStart(RSBItem metaItem, string[] param)
        {
            GetParameters(metaItem, param);

            // A missing X or Y attribute ends the feed with an RSBException before any item is
            // read.
            if (_xAttr.CountItems() == 0)
            {
                throw new RSBException("googlescatterchart formatter", "xattr is required.");
            }
            if (_yAttr.CountItems() == 0)
            {
                throw new RSBException("googlescatterchart formatter", "yattr is required.");
            }

            // Optional settings are checked against their allowed values only when given, so
            // leaving one empty skips its check.
            if (!Formattersu.FormatterUtil.IsNullOrEmpty(_legendOrientation))
                CheckValues(PARAM_LEGENDORIENTATION, _legendOrientation, "VERTICAL,HORIZONTAL", OP_NAME);
            if (!Formattersu.FormatterUtil.IsNullOrEmpty(_legendPosition))
                CheckValues(PARAM_LEGENDPOSITION, _legendPosition, VALUES_LEGENDPOSITION, OP_NAME);
            if (!Formattersu.FormatterUtil.IsNullOrEmpty(_markerShape))
                CheckValues(PARAM_MARKERSHAPE, _markerShape, VALUES_MARKERSHAPE, OP_NAME);

            // Unlike the pie chart, a conversion failure here is not caught and propagates out of
            // FeedStart.
            width = Formattersu.FormatterUtil.IntToText(_width);
            height = Formattersu.FormatterUtil.IntToText(_height);
            title = _chartTitle;

            // Series 0 holds the X values and series 1 the Y values. Both must exist before
            // FormatItem, which reads them by index.
            dataPoints.Add(new Formattersu.JsonArrayList());
            dataPoints.Add(new Formattersu.JsonArrayList());

            return "";
        }


        public string FormatItem(RSBItem item)
        {
            // Each item appends once to both series and to the labels, so the lists stay the same
            // length and entry n of each belongs to item n. Only the first configured X and Y
            // attribute names are used.
            GetDataPoint(0).Add(item.GetAttr(Formattersu.ExpressionParser.ToStringValue<object>(_xAttr.ReadItem(0), 'ˀ', 'ʙ')));
            GetDataPoint(1).Add(item.GetAttr(Formattersu.ExpressionParser.ToStringValue<object>(_yAttr.ReadItem(0), 'f', '?')));
            label.Add(item.GetAttr(_labelAttr));
            return "";
        }

        public string FeedEnd()
        {
            // The chart type code "s" is passed along with the two series and the labels gathered
            // so far.
            String chart = BuildChart("s", false);

            return chart;
        }

    }
}
