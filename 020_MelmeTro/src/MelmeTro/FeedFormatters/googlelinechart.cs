/*
 * Builds a Google line chart from a feed, calling FeedStart, then FormatItem for each item, then
 * FeedEnd. FeedStart reads the parameters, requires at least one xattr and one yattr entry, checks
 * the legend options and sets size and title. FormatItem stores data as X and Y series pairs in
 * dataPoints and adds one label per item. FeedEnd moves buffered axis values into the inherited
 * lists and returns the BuildChart result for CHART_LINE, while the other two stages return empty
 * strings.
 */
using System;
using System.Web.UI;
using System.Text.RegularExpressions;
using Formattersu;

namespace MelmeTro.FeedFormatters
{
	public class googlelinechart : GchartCommon, GalveMexFormatter
	{
		private const String OP_NAME = "googlelinechart";

		#region Info
		public String Info()
		{
			return "<rsb:info desc='Formats a feed as a line chart using the Google charting API.'>"
            + "<ns prefix='Chart'          name='http://www.feedcharts.example/ns?GChartFormatter/v1'/>"
            + "<input name='xattr'              desc='The feed attribute to use for the X axis data.' required='true' />"
            + "<input name='yattr#'             desc='The feed attribute to use for the Y axis data.' required='true' />"
            + "<input name='labelattr'          desc='The feed attribute to use for X axis labels.' />"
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
		#endregion

		private JsonArrayList data = new JsonArrayList();
		private JsonArrayList _xValues = new JsonArrayList(); //xaxis values
		private JsonArrayList _yValues = new JsonArrayList(); //yaxis values
		private bool yNumeric = true;

		#region FeedStart
		public String FeedStart(RSBItem metaItem, string[] param)
		{
			GetParameters(metaItem, param);

			if (_xAttr.CountItems() == 0)
				throw new RSBException("googlelinechart formatter", "xattr is required.");

			if (_yAttr.CountItems() == 0)
				throw new RSBException("googlelinechart formatter", "yattr is required.");

			CheckValues(
				PARAM_LEGENDORIENTATION,
				_legendOrientation,
				"VERTICAL,HORIZONTAL",
				OP_NAME);

			CheckValues(
				PARAM_LEGENDPOSITION,
				_legendPosition,
				VALUES_LEGENDPOSITION,
				OP_NAME);

			width = FormatterUtil.IntToText( _width );
			height = FormatterUtil.IntToText( _height );
			title = _chartTitle;

			return "";
		}
		#endregion

		#region FormatItem
		public String FormatItem(RSBItem item)
		{
			// Even slot 2i holds the X values paired with Y attribute i, and only the first xattr
			// entry is read. With two yattr entries the layout is 0: X, 1: first Y, 2: X, 3:
			// second Y. The while loop fills every missing slot up to the index because the index
			// jumps by two: at i=1 it adds slots 1 and 2.
			for (int i=0; i<_yAttr.CountItems(); i++)
			{
				while ( dataPoints.CountItems() <= i * 2 ) 
					dataPoints.Add( new JsonArrayList() );

				GetDataPoint( i * 2 ).Add(item.GetAttr( _xAttr.ReadItem(0) as string));
			}

			// Odd slot 2i+1 receives this item's value of Y attribute i, so each X list and its Y
			// list grow together and keep equal length.
			for (int i=0; i<_yAttr.CountItems(); i++)
			{
				while ( dataPoints.CountItems() <= i * 2 + 1 ) 
					dataPoints.Add( new JsonArrayList() );
					
				GetDataPoint( i * 2 + 1 ).Add(item.GetAttr(_yAttr.ReadItem(i) as string));
			}

			// Without labelattr the X value itself labels the point, so the labels line up with
			// the X series.
			if(FormatterUtil.IsNullOrEmpty( _labelAttr ))
				label.Add(item.GetAttr( _xAttr.ReadItem(0) as string ));
			else
				label.Add(item.GetAttr(_labelAttr));

			return "";
		}
		#endregion

		#region FeedEnd
		public String FeedEnd()
		{
			for (int i=0; i<_xValues.CountItems(); i++)
				xValues.Add(_xValues.ReadItem(i));

			// Non-numeric Y values become labels: on label when orientation is exactly VERTICAL,
			// otherwise on labelyleft.
			if ( yNumeric )
				for (int i=0; i<_yValues.CountItems(); i++)
					yValues.Add(_yValues.ReadItem(i));
			else
				for (int i=0; i<_yValues.CountItems(); i++)
					if("VERTICAL".Equals(_orientation))
						label.Add(_yValues.ReadItem(i));
					else
						labelyleft.Add(_yValues.ReadItem(i));

			return BuildChart(CHART_LINE, false);
		}
		#endregion

		/// <summary>
		/// The as cast turns a non-string input into null, which Regex.Match rejects with
		/// ArgumentNullException.
		/// </summary>
		internal static Match MatchPattern<TInput, TRegex>(TRegex regex, TInput input, short keyA, char keyB) where TInput : class where TRegex : Regex
		{
			return regex.Match(input as string);
		}

		internal static string ConcatValues(string[] values, int keyA, int keyB)
		{
			return String.Concat(values);
		}

		internal static double ToDoubleValue<T>(T value, char keyA, short keyB)
		{
			return Convert.ToDouble(value);
		}
	}
}
