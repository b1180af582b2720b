/*
 * Builds a Google bar chart from a feed in three stages that must run in order. FeedStart reads
 * the parameters, rejects a feed with no dataattr entries, checks the legend options and copies
 * size and title into inherited chart fields. FormatItem runs once per item, appending each data
 * attribute's value to its own series in dataPoints and the label attribute's value to one axis
 * label list. FeedEnd moves any buffered axis values into the inherited lists and calls BuildChart
 * with one of four bar chart types, and its result is the only output.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Text.RegularExpressions;
using Formattersu;

namespace MelmeTro.FeedFormatters
{
	public class googlebarchart : GchartCommon, GalveMexFormatter
	{
		private const String OP_NAME = "googlebarchart";

		#region Info
		public String Info()
		{
			return "<rsb:info desc='Formats a feed as a bar chart using the Google charting API.'>"
            + "<ns prefix='Chart'          name='http://www.feedcharts.example/ns?GChartFormatter/v1'/>"
            + "<input name='dataattr#'          desc='The feed attribute to use for data for each bar.' required='true' />"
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
            + "<input name='orientation'        desc='Orientation of the chart (VERTICAL or HORIZONTAL). Default is VERTICAL.' values='VERTICAL,HORIZONTAL' default='VERTICAL' />"
            + "<input name='bartype'            desc='Bar types for multiple data streams (GROUP or STACK). Default is GROUP.' values='GROUP,STACK' default='GROUP' />"
            + "<output                                        desc='Image tag for the chart as configured with the input parameters.' />"
            + "</rsb:info>";
		}
		#endregion


		private JsonArrayList _xValues = new JsonArrayList(); //xaxis values
		private JsonArrayList _yValues = new JsonArrayList(); //yaxis values
		/// <summary>
		/// Decides in FeedEnd whether _yValues are plotted as numbers or used as category labels;
		/// it starts true.
		/// </summary>
		private bool yNumeric = true;

		#region FeedStart
		public String FeedStart(RSBItem metaItem, string[] param) {
			GetParameters(metaItem, param);

			// Each dataattr# entry is one bar series, so with no entries there would be nothing to
			// plot.
			if (_dataAttr.CountItems() == 0)
				throw new RSBException("googlebarchart formatter", "At least one value much be supplied for dataAttr#.");

			CheckValues(PARAM_LEGENDORIENTATION, _legendOrientation, "VERTICAL,HORIZONTAL", OP_NAME );
			CheckValues(PARAM_LEGENDPOSITION   , _legendPosition,    VALUES_LEGENDPOSITION , OP_NAME );
			CheckValues(PARAM_ORIENTATION      , _legendOrientation, "VERTICAL,HORIZONTAL", OP_NAME );

			width = FormatterUtil.IntToText( _width );
			height = FormatterUtil.IntToText( _height );
			title = _chartTitle;

			// Nothing is written at feed start or per item; all output comes from FeedEnd.
			return "";
		}
		#endregion

		#region FormatItem
		public String FormatItem(RSBItem item)
		{
			for (int i=0; i<_dataAttr.CountItems(); i++)
			{
				// Series i is created the first time index i is reached, so with three data
				// attributes the first item creates series 0 to 2 and later items only append; a
				// plain if is enough because i grows by one each pass.
				if ( dataPoints.CountItems() <= i ) 
					dataPoints.Add( new JsonArrayList() );

				GetDataPoint( i ).Add(item.GetAttr(_dataAttr.ReadItem(i) as string));
			}

			// Bars laid out horizontally put their categories on the left Y axis; any other
			// orientation, including an unset one, labels the X axis.
			if("HORIZONTAL".Equals( _orientation ))
				labelyleft.Add(item.GetAttr(_labelAttr));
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

			// Numeric Y values go to yValues; otherwise each one becomes a category label, on
			// label only when orientation is exactly VERTICAL and on labelyleft for every other
			// value.
			if ( yNumeric )
				for (int i=0; i<_yValues.CountItems(); i++)
					yValues.Add(_yValues.ReadItem(i));
			else
				for (int i=0; i<_yValues.CountItems(); i++)
					if("VERTICAL".Equals(_orientation))
						label.Add(_yValues.ReadItem(i));
					else
						labelyleft.Add(_yValues.ReadItem(i));
			

			string str;

			// Comparisons are exact and case-sensitive: any bartype other than GROUP gives a
			// stacked chart, so bartype=group with orientation HORIZONTAL selects CHART_BARHS.
			if("GROUP".Equals( _barType ))
				if("HORIZONTAL".Equals( _orientation ))
					str = BuildChart(CHART_BARHG, false);
				else
					str = BuildChart(CHART_BARVG, false);
			else
				if("HORIZONTAL".Equals( _orientation ))
					str = BuildChart(CHART_BARHS, false);
				else
					str = BuildChart(CHART_BARVS, false);

			return str;
		}
		#endregion

		/// <summary>
		/// A T that is not a string becomes null after the as cast, and ToCharArray on null throws
		/// NullReferenceException.
		/// </summary>
		internal static char[] DecodeChars<T>(T text, char keyA, int keyB) where T : class
		{
			return (text as string).ToCharArray();
		}

		internal static CultureInfo GetCulture(char keyA, int keyB)
		{
			return CultureInfo.CurrentCulture;
		}

		internal static string EscapeRegex<T>(T text, short keyA, int keyB) where T : class
		{
			return Regex.Escape(text as string);
		}
	}
}
