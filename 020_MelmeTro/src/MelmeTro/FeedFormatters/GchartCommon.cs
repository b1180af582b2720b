/*
 * Builds a Google Chart API image URL from series data and display options, and returns it wrapped
 * in an HTML img tag. Callers fill dataPoints with one JsonArrayList per series, set the public
 * option fields, and can call GetParameters to load settings from an RSBItem's attributes.
 * BuildChart then turns that shared state into URL parameters in a fixed order: data, colors, axis
 * labels, slice labels, size, title, fill, markers, legend, and finally scaling and axis ranges.
 * CheckValues lets a caller test an option against one of the comma-separated VALUES_ lists before
 * building.
 */
using System;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using MelmeTro;

using Formattersu;

namespace MelmeTro.FeedFormatters
{
	/// <summary>
	/// Holds the settings for one chart. Lists filled by GetParameters only grow, so a reused
	/// instance keeps the entries from earlier calls.
	/// </summary>
	public class GchartCommon
	{
		/// <summary>
		/// Input declarations as markup text, one input element per option, with description and
		/// required or default flags. They are not read anywhere in this class.
		/// </summary>
		public const string P_GLOBALS = "<ns prefix='chart' name='http://www.melmetro.example/ns?ChartFormatter/v1'/>"+
			"<input name='xaxis'         desc='The MelmeTro attribute to use for X axis data.' required='true' />"+
			"<input name='yaxis'         desc='The MelmeTro attribute to use for Y axis data.' required='true' />"+
			"<input name='datacolor#'    desc='Color for the data representaion (bar, line, slices, etc.)' />"+
			"<input name='labelyleft#'   desc='The labels for the left y axis.' />"+
			"<input name='labelyright#'  desc='The labels for the right y axis.' />"+
			"<input name='labelxtop#'    desc='The labels for the top x axis.' />"+
            "<input name='label#'        desc='The labels for the bottom x axis, or in the case of a pie chart, the pie chart labels.' />"+
			"<input name='title'         desc='The title of the chart.' default='' />"+
			"<input name='width'         desc='The width of the chart.' default='' />"+
			"<input name='height'        desc='The height of the chart.' default='' />"+
			"<input name='scalemin'      desc='The minimum value for data scaling  If this is used a scalemax must also be defined.' />"+
			"<input name='scalemax'      desc='The maximum value for data scaling.  If this is used a scalemin must also be defined.' />";
		/// <summary>
		/// Input declarations for the map variant. Region is limited to the listed values, and the
		/// defaults are 440x220 with an off color of FFFFFF.
		/// </summary>
		public const string P_MAP =
			"<input name='region' desc='The region of the maps.' required=true values='africa,asia,europe,middle_east,south_america,usa,world' />" +
			"<input name='width' desc='The width of the chart.' default='440' />" +
			"<input name='height' desc='The height of the chart.' default='220' />" +
			"<input name='bgcolor' desc='The background (water) color of the map.' default='' />" +
			"<input name='startcolor' desc='The color to start at.' default='' />" +
			"<input name='endcolor' desc='The color to end at.' default='' />" +
			"<input name='offcolor' desc='The color to use for countries/states not colored.' default='FFFFFF' />" +
			"<input name='color#' desc='The list of states or countries to be colored.' />";
        public const string P_Y =
            "<input name='y#' desc='The Y values for the chart.' required=true />";

		/// <summary>
		/// Attribute names that GetParameters looks up on the RSBItem. Several of them (dataattr,
		/// xattr, yattr, datacolor, legend and the three label sets) may repeat and are read by
		/// index.
		/// </summary>
		protected internal const string PARAM_XATTR = "xattr" ;
		protected internal const string PARAM_YATTR = "yattr" ;
		protected internal const string PARAM_DATAATTR = "dataattr" ;
		protected internal const string PARAM_LABELATTR = "labelattr";
		protected internal const string PARAM_WIDTH = "width";
		protected internal const string PARAM_HEIGHT = "height";
		protected internal const string PARAM_CHARTTITLE = "title";
		protected internal const string PARAM_CHARTTITLECOLOR = "titlecolor";
		protected internal const string PARAM_CHARTTITLESIZE = "titlesize";
		protected internal const string PARAM_3DENABLE = "3d";

		protected internal const string PARAM_ORIENTATION = "orientation";
		protected internal const string PARAM_BARTYPE = "bartype";
		protected internal const string PARAM_LABELYLEFT = "labelyleft";
		protected internal const string PARAM_LABELYRIGHT = "labelyright";
		protected internal const string PARAM_LABELXTOP = "labelxtop";
		protected internal const string PARAM_DATALABELS = "datalabels";
		protected internal const string PARAM_YINTERVAL = "yinterval";
		protected internal const string PARAM_SCALEMIN = "scalemin";
		protected internal const string PARAM_SCALEMAX = "scalemax";
		protected internal const string PARAM_DATACOLOR = "datacolor";
		protected internal const string PARAM_LEGEND = "legend";
		protected internal const string PARAM_LEGENDPOSITION = "legendpos";
		protected internal const string PARAM_LEGENDORIENTATION = "legendorient";
		protected internal const string PARAM_FILL = "fill";
		protected internal const string PARAM_MARKERSTYLE = "markerstyle";
		protected internal const string PARAM_MARKERCOLOR = "markercolor";
		protected internal const string PARAM_MARKERSHAPE = "markershape";
		protected internal const string PARAM_MARKERSIZE = "markersize";
		
		/// <summary>
		/// Comma-separated lists of allowed values, meant to be passed as validValues to
		/// CheckValues. Matching is case-insensitive there.
		/// </summary>
		protected internal const string VALUES_ORIENTATION = "VERTICAL,HORIZONTAL";
		protected internal const string VALUES_BARTYPE = "GROUP,STACK";
		protected internal const string VALUES_LEGENDPOSITION = "TOP,BOTTOM,LEFT,RIGHT";
		protected internal const string VALUES_LEGENDORIENTATION = "VERTICAL,HORIZONTAL";
		protected internal const string VALUES_MARKERSHAPE = "CIRCLE,ARROW,CROSS,DIAMOND,SQUARE,X";

		/// <summary>
		/// Values for the Google Chart cht parameter. BuildChart compares ChartType against
		/// CHART_BARHG, CHART_BARVG, CHART_LINE and CHART_SCAT to pick its scaling and axis logic.
		/// Every other code gets no automatic range.
		/// </summary>
		public const string CHART_PIE2D = "p";
		public const string CHART_PIE3D = "p3";
		public const string CHART_LINE = "lxy";
		public const string CHART_BARHG = "bhg";
		public const string CHART_BARVG = "bvg";
		public const string CHART_BARHS = "bhs";
		public const string CHART_BARVS = "bvs";
		public const string CHART_SCAT = "s";

		/// <summary>
		/// Each entry is one value of a repeatable attribute, appended in index order by
		/// GetParameters.
		/// </summary>
		protected internal JsonArrayList _xAttr = new JsonArrayList() ;
		protected internal JsonArrayList _yAttr = new JsonArrayList() ;
		protected internal JsonArrayList _dataAttr = new JsonArrayList() ;
		protected internal string _labelAttr = null;
		/// <summary>
		/// Replaced by the integer value of the width and height attributes when those are
		/// non-empty. BuildChart sizes the image from the public width and height strings instead.
		/// </summary>
		protected internal int _width = 412;
		protected internal int _height = 296;
		protected internal string _chartTitle = "";
		protected internal string _chartTitleColor = "";
		protected internal string _chartTitleSize = "";
		protected internal bool _3dEnable = false;

		/// <summary>
		/// The orientation is compared case-sensitively with "HORIZONTAL" in BuildChart. The legend
		/// fields are lower-cased before they are compared.
		/// </summary>
		protected internal string _orientation = "VERTICAL";
		protected internal string _barType = "GROUP";
		protected internal string _legendOrientation = "VERTICAL";
		protected internal string _legendPosition = "RIGHT";
		protected internal string _fill = null;
		protected internal string _markerStyle = null;
		protected internal string _markerShape = null;
		protected internal string _markerSize = null;
		protected internal string _markerColor = null;
		/// <summary>
		/// One element per series, and each element must be a JsonArrayList of values. In the
		/// automatic-range path of BuildChart, even indices are treated as X series and odd indices
		/// as Y series.
		/// </summary>
		public JsonArrayList dataPoints = new JsonArrayList();
		public JsonArrayList xValues = new JsonArrayList();
		public JsonArrayList yValues = new JsonArrayList();
		/// <summary>
		/// When any of these three lists is non-empty, BuildChart adds a labelled axis: left y,
		/// right y or top x. The first non-empty list gets axis index 0, the next one index 1, and
		/// so on.
		/// </summary>
		public JsonArrayList labelyleft = new JsonArrayList();
		public JsonArrayList labelyright = new JsonArrayList();
		public JsonArrayList labelxtop = new JsonArrayList();
		public JsonArrayList label = new JsonArrayList();
		public JsonArrayList legend = new JsonArrayList();
		public JsonArrayList dataColor = new JsonArrayList();
		/// <summary>
		/// String options that BuildChart reads directly. A null or empty value means the option is
		/// left out of the URL, or a built-in default is used instead.
		/// </summary>
		public string height = null;
		public string width = null;
		public string title = null;
		public string titleColor = null;
		public string titleSize = null;
		public string scalemin = null;
		public string scalemax = null;
		public string yInterval = null;
		public string dataLabels = null;

		/// <summary>
		/// Copies chart settings from metaItem's attributes into this instance's fields. Null or
		/// empty single values leave the field's current default unchanged. Repeatable attributes
		/// are appended to their lists, so calling this twice duplicates those entries.
		/// </summary>
		public void GetParameters(RSBItem metaItem, string[] param)
		{
			for(int i = 0; i < metaItem.GetAttrCount(PARAM_DATAATTR); i++)
			{
				_dataAttr.Add(metaItem.GetAttr(PARAM_DATAATTR, i));
			}
			for(int i = 0; i < metaItem.GetAttrCount(PARAM_XATTR); i++)
				_xAttr.Add(metaItem.GetAttr(PARAM_XATTR, i));
			for(int i = 0; i < metaItem.GetAttrCount(PARAM_YATTR); i++)
				_yAttr.Add(metaItem.GetAttr(PARAM_YATTR, i));
			_labelAttr = metaItem.GetAttr(PARAM_LABELATTR);
			// Convert.ToInt32 throws a FormatException if a width or height value is not an
			// integer.
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_WIDTH)))
				_width = Convert.ToInt32(metaItem.GetAttr(PARAM_WIDTH));
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_HEIGHT)))
				_height = Convert.ToInt32(metaItem.GetAttr(PARAM_HEIGHT));
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_CHARTTITLE)))
				_chartTitle = metaItem.GetAttr(PARAM_CHARTTITLE);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_CHARTTITLECOLOR)))
				_chartTitleColor = metaItem.GetAttr(PARAM_CHARTTITLECOLOR);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_CHARTTITLESIZE)))
				_chartTitleSize = metaItem.GetAttr(PARAM_CHARTTITLESIZE);
			// Only a value that starts with lowercase "yes", or is exactly "1", turns 3D on. For
			// example "Yes" or "true" leave it false.
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_3DENABLE)))
				_3dEnable = metaItem.GetAttr(PARAM_3DENABLE).StartsWith("yes") || metaItem.GetAttr(PARAM_3DENABLE) == "1";
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_ORIENTATION)))
				_orientation = metaItem.GetAttr(PARAM_ORIENTATION);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_BARTYPE)))
				_barType = metaItem.GetAttr(PARAM_BARTYPE);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_DATALABELS)))
				dataLabels = metaItem.GetAttr(PARAM_DATALABELS);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_YINTERVAL)))
				yInterval = metaItem.GetAttr(PARAM_YINTERVAL);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_SCALEMIN)))
				scalemin = metaItem.GetAttr(PARAM_SCALEMIN);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_SCALEMAX)))
				scalemax = metaItem.GetAttr(PARAM_SCALEMAX);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_LEGENDORIENTATION)))
				_legendOrientation = metaItem.GetAttr(PARAM_LEGENDORIENTATION);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_LEGENDPOSITION)))
				_legendPosition = metaItem.GetAttr(PARAM_LEGENDPOSITION);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_FILL)))
				_fill = metaItem.GetAttr(PARAM_FILL);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_MARKERSTYLE)))
				_markerStyle = metaItem.GetAttr(PARAM_MARKERSTYLE);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_MARKERCOLOR)))
				_markerColor = metaItem.GetAttr(PARAM_MARKERCOLOR);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_MARKERSHAPE)))
				_markerShape = metaItem.GetAttr(PARAM_MARKERSHAPE);
			if(!FormatterUtil.IsNullOrEmpty(metaItem.GetAttr(PARAM_MARKERSIZE)))
				_markerSize = metaItem.GetAttr(PARAM_MARKERSIZE);
			// Each occurrence of a repeatable attribute becomes one list entry, kept in index
			// order.
			if(metaItem.GetAttrCount(PARAM_DATACOLOR) > 0)
				for(int i = 0; i < metaItem.GetAttrCount(PARAM_DATACOLOR); i++)
					dataColor.Add(metaItem.GetAttr(PARAM_DATACOLOR, i));
			if(metaItem.GetAttrCount(PARAM_LEGEND) > 0)
				for(int i = 0; i < metaItem.GetAttrCount(PARAM_LEGEND); i++)
					legend.Add(metaItem.GetAttr(PARAM_LEGEND, i));
			if(metaItem.GetAttrCount(PARAM_LABELYLEFT) > 0)
				for(int i = 0; i < metaItem.GetAttrCount(PARAM_LABELYLEFT); i++)
					labelyleft.Add(metaItem.GetAttr(PARAM_LABELYLEFT, i));
			if(metaItem.GetAttrCount(PARAM_LABELYRIGHT) > 0)
				for(int i = 0; i < metaItem.GetAttrCount(PARAM_LABELYRIGHT); i++)
					labelyright.Add(metaItem.GetAttr(PARAM_LABELYRIGHT, i));
			if(metaItem.GetAttrCount(PARAM_LABELXTOP) > 0)
				for(int i = 0; i < metaItem.GetAttrCount(PARAM_LABELXTOP); i++)
					labelxtop.Add(metaItem.GetAttr(PARAM_LABELXTOP, i));
		}

		/// <summary>
		/// Throws RSBException, naming the formatter and listing validValues, unless value equals
		/// one of the comma-separated entries. For example "horizontal" passes against
		/// VALUES_ORIENTATION, while "diagonal" throws.
		/// </summary>
		public void CheckValues(string name, string value, string validValues, string formatterName)
		{
			bool check = false;
			string[] values = EncodingHelper.SplitSimple(validValues, ",");
			for(int i = 0; i < values.Length; i ++)
			{
				// The comparison is ordinal and ignores case. It stops at the first match.
				if(string.Equals(values[i], value, StringComparison.OrdinalIgnoreCase))
				{
					check = true;
					break;
				}
			}
			if(!check)
			{
				throw new RSBException(formatterName + " formatter",
					"Valid values for " + name + " are (" + validValues + ").");
			}
        }

        /// <summary>
        /// Returns the series at the given index. dataPoints[index] must be a JsonArrayList, or the
        /// cast fails.
        /// </summary>
        protected internal JsonArrayList GetDataPoint(int index)
        {
            JsonArrayList list;

            list = (JsonArrayList)dataPoints[index];

            return list;
        }

        /// <summary>
        /// Returns value y of series x as text. The stored element must be non-null, because
        /// ToString is called on it.
        /// </summary>
        protected internal string GetDataPoint(int x, int y)
        {
            string value;

            value = GetDataPoint(x)[y].ToString();

            return value;
        }

        /// <summary>
        /// Builds the chart URL by string concatenation and wraps it in an img tag. Option values
        /// are inserted as they are given. Several parameters, such as chm and chts, can be
        /// appended more than once when more than one source for them is set.
        /// </summary>
        public string BuildChart(string ChartType, bool useY)
        {
            string chartUrl;
            int i;
            int j;
            string chds;
                
            chartUrl = "http://chart.apis.google.com/chart?cht=" + ChartType ;

            chartUrl += "&chd=t:";

            // Tracks the minimum and maximum of each series while the data is written. An empty
            // series keeps MaxValue as its min and MinValue as its max.
            double[] min = new double[dataPoints.Count];
            double[] max = new double[dataPoints.Count];
            for (i = 0; i < dataPoints.Count; i++)
            {
                min[i] = double.MaxValue;
                max[i] = double.MinValue;
                if (i > 0)
                {
                    chartUrl += "|";
                }
                for (j = 0; j < GetDataPoint(i).Count; j++)
                {
                    if (j > 0)
                    {
                        chartUrl += ",";
                    }
                    chartUrl += GetDataPoint(i, j);

                    // Values that do not parse count as 0 for the min and max, although the raw
                    // text still goes into chd. Example: series "3","x","9" writes "3,x,9" and
                    // records min 0, max 9.
                    double val = FormatterUtil.ParseDouble(GetDataPoint(i, j), 0);
                    if (val > max[i]) max[i] = val;
                    if (val < min[i]) min[i] = val;
                }
            }
            // chbh=a is appended for every chart type, not only bar charts.
            chartUrl += "&chbh=a";

            // Colors are joined with commas in list order. Example: ["FF0000","00FF00"] gives
            // "&chco=FF0000,00FF00".
            if (dataColor.Count > 0)
            {
                chartUrl += "&chco=" + dataColor[0];
                for (i = 1; i < dataColor.Count; i++)
                {
                    chartUrl += "," + dataColor[i];
                }
            }


            // label axes
            chds = "";
            String _axisType = "chxt=";
            string _axisLabels = "chxl=";
            // Starts at -1 so that the first labelled axis gets index 0. A value still at -1 after
            // the three checks means no chxl is emitted. The letters added to chds (y, r, t)
            // record the axis order that chxt uses later.
            int nAxes = -1;
            if (labelyleft.Count > 0)
            {
                nAxes += 1;
                chds += "y";
                _axisType += "y,";
                _axisLabels += nAxes + ":|";
                // For a horizontal orientation the left labels are written in reverse. Example:
                // ["A","B","C"] gives "0:|C|B|A|".
                if (_orientation.Equals("HORIZONTAL"))
                {
                    for (j = labelyleft.Count - 1; j >= 0; j--)
                    {
                        _axisLabels += labelyleft[j] + "|";
                    }
                }
                else
                {
                    for (j = 0; j < labelyleft.Count; j++)
                    {
                        _axisLabels += labelyleft[j] + "|";
                    }
                }
            }
            if (labelyright.Count > 0)
            {
                nAxes += 1;
                _axisType += "r,";
                chds += "r";
                _axisLabels += nAxes + ":|";
                for (j = 0; j < labelyright.Count; j++)
                {
                    _axisLabels += labelyright[j] + "|";
                }
            }
            if (labelxtop.Count > 0)
            {
                nAxes += 1;
                _axisType += "t,";
                chds += "t";
                _axisLabels += nAxes + ":|";
                for (j = 0; j < labelxtop.Count; j++)
                {
                    _axisLabels += labelxtop[j] + "|";
                }
            }
            // Drops the trailing "|". Example: left ["0","50"] plus right ["lo","hi"] gives
            // "chxl=0:|0|50|1:|lo|hi".
            if (nAxes >= 0)
            {
                _axisType = _axisType.Substring(0, _axisType.Length - 1);
                _axisLabels = _axisLabels.Substring(0, _axisLabels.Length - 1);
                chartUrl += "&" + _axisLabels;
            }
            // Labels are joined with "|". A null entry becomes an empty slot, so the positions of
            // the later labels stay the same.
            if (label.Count > 0)
            {
                string str = "&chl=";
                chartUrl += str;
                for (int x = 0; x < label.Count; x++)
                {
                    if (x > 0)
                    {
                        chartUrl += "|";
                    }
                    chartUrl += (label[x] ?? "");
                }
            }
            // dataLabels is passed through as a chm value with no change.
            if (!FormatterUtil.IsNullOrEmpty(dataLabels))
            {
                chartUrl += ("&chm=" + dataLabels);
            }
            // size
            string chs = "220";
            string chh = "100";
            // The size falls back to 220x100 unless both width and height are non-empty. If only
            // one is set, both defaults are still used.
            if (!(width == null || width.Equals("") || (height == null || height.Equals(""))))
            {
                chh = height;
                chs = width;
            }
            chartUrl += "&chs=" + chs + "x" + chh;


            // titles
            if (!(title == null || title.Equals("")))
            {
                chartUrl += ("&chtt=" + title);
                // chts is written as color,size with either part possibly empty. Example: color
                // "FF0000" with no size gives "&chts=FF0000,". This chts is only written when a
                // title is present.
                if (!(FormatterUtil.IsNullOrEmpty(_chartTitleColor) && FormatterUtil.IsNullOrEmpty(_chartTitleSize)))
                {
                    chartUrl += "&chts=";
                    if (!FormatterUtil.IsNullOrEmpty(_chartTitleColor))
                    {
                        chartUrl += _chartTitleColor;
                    }
                    chartUrl += ",";
                    if (!FormatterUtil.IsNullOrEmpty(_chartTitleSize))
                    {
                        chartUrl += _chartTitleSize;
                    }
                }
            }
            // This second chts comes from the public titleColor and titleSize fields. It is
            // appended even when there is no title, and it can follow the one above.
            if (!(FormatterUtil.IsNullOrEmpty(titleColor) && FormatterUtil.IsNullOrEmpty(titleSize)))
            {
                chartUrl += "&chts=";
                if (!FormatterUtil.IsNullOrEmpty(titleColor))
                {
                    chartUrl += titleColor;
                }
                chartUrl += ",";
                if (!FormatterUtil.IsNullOrEmpty(titleSize))
                {
                    chartUrl += titleSize;
                }
            }

            // background color
            if (!FormatterUtil.IsNullOrEmpty(_fill))
            {
                chartUrl += "&chf=" + _fill;
            }
            if (!FormatterUtil.IsNullOrEmpty(_markerStyle))
            {
                chartUrl += "&chm=" + _markerStyle;
            }
            // Builds a marker spec when any of shape, size or color is set. Example: shape
            // "Square" with no color or size gives "&chm=s,66CCCC,1,1.0,8". If the shape is empty,
            // the spec begins with a comma.
            if (!(FormatterUtil.IsNullOrEmpty(_markerShape) && FormatterUtil.IsNullOrEmpty(_markerSize) && FormatterUtil.IsNullOrEmpty(_markerColor)))
            {
                chartUrl += "&chm=";
                if (!FormatterUtil.IsNullOrEmpty(_markerShape))
                {
                    _markerShape = _markerShape.ToLower();
                    if (_markerShape.Equals("arrow"))
                    {
                        chartUrl += "a";
                    }
                    else if (_markerShape.Equals("circle"))
                    {
                        chartUrl += "o";
                    }
                    else if (_markerShape.Equals("cross"))
                    {
                        chartUrl += "c";
                    }
                    else if (_markerShape.Equals("diamond"))
                    {
                        chartUrl += "d";
                    }
                    else if (_markerShape.Equals("square"))
                    {
                        chartUrl += "s";
                    }
                    else if (_markerShape.Equals("x"))
                    {
                        chartUrl += "x";
                    }
                    else
                    {
                        // Any shape not in the list, compared in lower case, falls back to "o".
                        chartUrl += "o";
                    }
                }
                if (!FormatterUtil.IsNullOrEmpty(_markerColor))
                {
                    chartUrl += "," + _markerColor;
                }
                else
                {
                    chartUrl += ",66CCCC";
                }
                // The fields in the middle of the spec are fixed. Only the shape, color and size
                // come from options.
                chartUrl += ",1,1.0,";
                if (!FormatterUtil.IsNullOrEmpty(_markerSize))
                {
                    chartUrl += _markerSize;
                }
                else
                {
                    chartUrl += "8";
                }
            }

            // legends
            if (legend.Count > 0)
            {
                chartUrl += "&chdl=";
                for (int l = 0; l < legend.Count; l++)
                {
                    if (l > 0)
                    {
                        chartUrl += "|";
                    }
                    chartUrl = chartUrl + legend[l];
                }
                // Position and orientation are compared in lower case. A vertical legend whose
                // position matches none of the four options gets no chdlp at all.
                if (_legendOrientation.ToLower().Equals("horizontal"))
                {
                    if (_legendPosition.ToLower().Equals("top"))
                    {
                        chartUrl += ("&chdlp=t");
                    }
                    else if (_legendPosition.ToLower().Equals("bottom"))
                    {
                        chartUrl += ("&chdlp=b");
                    }
                    else
                    {
                        // A horizontal legend placed left or right aborts the whole build with an
                        // exception.
                        throw new RSBException("googlechartformatter",
                            "Horizontal legends can only be placed at the top or bottom.");
                    }
                }
                else
                {
                    if (_legendPosition.ToLower().Equals("top"))
                    {
                        chartUrl += ("&chdlp=tv");
                    }
                    else if (_legendPosition.ToLower().Equals("bottom"))
                    {
                        chartUrl += ("&chdlp=bv");
                    }
                    else if (_legendPosition.ToLower().Equals("left"))
                    {
                        chartUrl += ("&chdlp=l");
                    }
                    else if (_legendPosition.ToLower().Equals("right"))
                    {
                        chartUrl += ("&chdlp=r");
                    }
                }
            }

            // scaling
            if (!(FormatterUtil.IsNullOrEmpty(scalemin) || FormatterUtil.IsNullOrEmpty(scalemax)))
            {
                // Every series gets the same range. Example: three series with scalemin 0 and
                // scalemax 100 give "&chds=0,100,0,100,0,100".
                if (!ChartType.Equals(CHART_SCAT))
                {
                    chartUrl += ("&chds=" + scalemin + "," + scalemax);
                    for (int p = 1; p < dataPoints.Count; p++)
                    {
                        chartUrl += ("," + scalemin + "," + scalemax);
                    }
                }
                else
                {
                    // For scatter charts, the first series keeps its own computed min and max, and
                    // the given range applies after it. Example: X values 1..9 with scale 0,50
                    // give "&chds=1,9,0,50". This needs at least one series.
                    chartUrl += ("&chds=" + FormatterUtil.FormatDouble(min[0]) + "," + FormatterUtil.FormatDouble(max[0]) + "," + scalemin + "," + scalemax);
                }
                // The default step is a tenth of the range. Example: scalemin 0 and scalemax 50
                // give a yInterval of 5.
                if (FormatterUtil.IsNullOrEmpty(yInterval))
                {
                    yInterval = FormatterUtil.FormatDouble((FormatterUtil.ParseDouble(scalemax, 0) - FormatterUtil.ParseDouble(scalemin, 0)) / 10);
                }
                if (!FormatterUtil.IsNullOrEmpty(yInterval))
                {
                    // Makes sure a y axis letter is in chds, so that the chxt written below
                    // includes it.
                    int i2 = (chds.IndexOf("y"));
                    if (i2 < 0)
                    {
                        chds += "y";
                        i2 = chds.IndexOf("y");
                    }
                    if (ChartType.Equals(CHART_BARHG) || ChartType.Equals(CHART_BARVG))
                    {
                        // For horizontal grouped bars, the value range goes on an x axis. Its
                        // index is x's position in chds. Example: with chds "y" this becomes "yx"
                        // and writes "&chxt=x&chxr=1,0,50,5". A second chxt is then written from
                        // chds below.
                        if (_orientation.Equals("HORIZONTAL"))
                        {
                            i2 = chds.IndexOf("x");
                            if (i2 < 0)
                            {
                                chds += "x";
                                i2 = chds.IndexOf("x");
                            }
                            chartUrl += ("&chxt=x&chxr=" + i2 + "," + scalemin + "," + scalemax + "," + yInterval);
                        }
                        else
                        {
                            i2 = chds.IndexOf("y");
                            if (i2 < 0)
                            {
                                chds += "y";
                                i2 = chds.IndexOf("y");
                            }
                            chartUrl += ("&chxr=0," + scalemin + "," + scalemax + "," + yInterval);
                        }
                    }
                    else if (ChartType.Equals(CHART_LINE) || ChartType.Equals(CHART_SCAT))
                    {
                        chartUrl += ("&chxr=0," + scalemin + "," + scalemax + "," + yInterval);
                    }
                    // Writes chxt from the axis letters collected in chds, comma-separated in the
                    // order they were added, for example "y,r".
                    if (chds.Length > 0)
                    {
                        chartUrl += ("&chxt=" + chds.Substring(0, 1));
                        for (int i3 = 1; i3 < chds.Length; i3++)
                        {
                            chartUrl += ("," + EncodingHelper.Substring(chds, i3, i3 + 1));
                        }
                    }
                }
            }
            else
            {
                // compute ranges
                int k;
                // Automatic range. Series 0, 2, 4 and so on are pooled as X values. With no series
                // at all, the bounds stay at MaxValue and MinValue.
                double minAll = double.MaxValue;
                double maxAll = double.MinValue;
                for (k = 0; k < dataPoints.Count; k += 2)
                {
                    if (min[k] < minAll)
                    {
                        minAll = min[k];
                    }
                    if (max[k] > maxAll)
                    {
                        maxAll = max[k];
                    }
                }

                // Series 1, 3 and so on are pooled as Y values. With only one series this loop
                // never runs, and the Y bounds stay unset.
                double minAllY = double.MaxValue;
                double maxAllY = double.MinValue;
                for (k = 1; k < dataPoints.Count; k += 2)
                {
                    if (min[k] < minAllY)
                    {
                        minAllY = min[k];
                    }
                    if (max[k] > maxAllY)
                    {
                        maxAllY = max[k];
                    }
                }

                if (ChartType.Equals(CHART_BARHG) || ChartType.Equals(CHART_BARVG))
                {
                    double fMax = Math.Max(maxAll, maxAllY);
                    double fMin = Math.Min(minAll, minAllY);
                    if (FormatterUtil.IsNullOrEmpty(yInterval))
                    {
                        // The default step is the range divided by 100, rounded up, then
                        // multiplied by 10, so it is a multiple of 10. Example: values 3..87 give
                        // ceil(0.84)*10 = 10.
                        yInterval = FormatterUtil.FormatDouble(Math.Ceiling((fMax - fMin) / 10 / 10) * 10);
                    }

                    double interval = FormatterUtil.ParseDouble(yInterval, 0);
                    // The bounds are widened out to whole multiples of the interval. Example: min
                    // 3 with interval 10 becomes 0, while min 20, already a multiple, drops a full
                    // step to 10. A negative min has a non-positive remainder in C#, so it always
                    // drops a full step. Example: -5 becomes -15.
                    if ((fMin % interval) > 0)
                    {
                        fMin = fMin - (fMin % interval);
                    }
                    else
                    {
                        fMin = fMin - interval;
                    }
                    // The max is always raised. Example: 87 becomes 90, and an exact 90 becomes
                    // 100.
                    fMax = fMax + interval - fMax % interval;

                    chartUrl += ("&chds=" + FormatterUtil.FormatDouble(fMin) + "," + FormatterUtil.FormatDouble(fMax));

                    if (!FormatterUtil.IsNullOrEmpty(yInterval))
                    {
                        // Horizontal grouped bars put the range on an x axis, found or added in
                        // chds. Vertical grouped bars put it on axis 0.
                        if (_orientation.Equals("HORIZONTAL"))
                        {
                            int i2 = chds.IndexOf("x");
                            if (i2 < 0)
                            {
                                chds += "x";
                                i2 = chds.IndexOf("x");
                            }
                            chartUrl += ("&chxt=x&chxr=" + i2 + "," + FormatterUtil.FormatDouble(fMin) + "," + FormatterUtil.FormatDouble(fMax) + "," + yInterval);
                        }
                        else
                        {
                            int i2 = chds.IndexOf("y");
                            if (i2 < 0)
                            {
                                chds += "y";
                                i2 = chds.IndexOf("y");
                            }
                            chartUrl += ("&chxr=0," + FormatterUtil.FormatDouble(fMin) + "," + FormatterUtil.FormatDouble(fMax) + "," + yInterval);
                        }
                    }
                }
                else if (ChartType.Equals(CHART_LINE) || ChartType.Equals(CHART_SCAT))
                {
                    // Line and scatter charts take the interval and the rounded bounds from the Y
                    // series only. The X bounds stay exactly as they are in the data.
                    if (FormatterUtil.IsNullOrEmpty(yInterval))
                    {
                        yInterval = FormatterUtil.FormatDouble(Math.Ceiling((maxAllY - minAllY) / 10 / 10) * 10);
                    }

                    double interval = FormatterUtil.ParseDouble(yInterval, 0);
                    if ((minAllY % interval) > 0)
                    {
                        minAllY = minAllY - (minAllY % interval);
                    }
                    else
                    {
                        minAllY = minAllY - interval;
                    }
                    maxAllY = maxAllY + interval - maxAllY % interval;

                    // Writes one min,max pair per series, alternating X bounds for even indices
                    // and Y bounds for odd ones. Example: four series give
                    // xmin,xmax,ymin,ymax,xmin,xmax,ymin,ymax.
                    chartUrl += ("&chds=" + FormatterUtil.FormatDouble(minAll) + "," + FormatterUtil.FormatDouble(maxAll));
                    for (k = 1; k < dataPoints.Count; k++)
                    {
                        switch (k % 2)
                        {
                            case 1: chartUrl += ("," + FormatterUtil.FormatDouble(minAllY) + "," + FormatterUtil.FormatDouble(maxAllY)); break;
                            case 0: chartUrl += ("," + FormatterUtil.FormatDouble(minAll) + "," + FormatterUtil.FormatDouble(maxAll)); break;
                            default: break;
                        }
                    }
                    if (!FormatterUtil.IsNullOrEmpty(yInterval))
                    {
                        // The Y range goes on whichever axis index y holds in chds. If no y label
                        // axis was set, y is appended, so its index equals the number of labelled
                        // axes already in chds.
                        int i2 = chds.IndexOf("y");
                        if (i2 < 0)
                        {
                            chds += "y";
                            i2 = chds.IndexOf("y");
                        }
                        chartUrl += ("&chxr=" + i2 + "," + FormatterUtil.FormatDouble(minAllY) + "," + FormatterUtil.FormatDouble(maxAllY) + "," + yInterval);
                    }
                }
                // Pie and stacked bar types reach this point with no chds or chxr. Only the axis
                // list from their label sets is written.
                if (chds.Length > 0)
                {
                    chartUrl += ("&chxt=" + chds.Substring(0, 1));
                    for (i = 1; i < chds.Length; i++)
                    {
                        chartUrl += ("," + EncodingHelper.Substring(chds, i, i + 1));
                    }
                }
            }

            // The src attribute is single-quoted, so any apostrophe left after attribute encoding
            // is turned into &#39;. This keeps the URL inside the quotes.
            string sRet = "<img src='" + HttpUtility.HtmlAttributeEncode(chartUrl).Replace("'", "&#39;") + "' alt='' />";
            return sRet;
        }
    }
}
