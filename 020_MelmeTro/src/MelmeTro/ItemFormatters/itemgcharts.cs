#define CODE

using System;
using MelmeTro;
using System.Web;
using Formattersu;

namespace MelmeTro.ItemFormatters
{
    /** - internal use only - */
    sealed class ItemGCharts
    {
        /// <summary>
        /// Shared input description for the x/y charts, reused by the pie and scatter formatters'
        /// Info.
        /// </summary>
        public const string P_GLOBALS = "<input name='x#' desc='The X values for the chart.' required=true />" +
        "<input name='labelyleft#' desc='The labels for the left y axis.' />" +
        "<input name='labelyright#' desc='The labels for the right y axis.' />" +
        "<input name='labelxtop#' desc='The labels for the top x axis.' />" +
        "<input name='label#' desc='The labels for the bottom x axis, or in the case of a pie chart, " +
          "the pie chart labels.' />"+
       "<input name='title' desc='The title of the chart.' default='' />" +
        "<input name='width' desc='The width of the chart.' default='' />" +
        "<input name='height' desc='The height of the chart.' default='' />" +
        "<input name='scalemin' desc='The minimum value for data scaling  If this is used a scalemax " +
            "must also be defined.' />" +
        "<input name='scalemax' desc='The maximum value for data scaling.  If this is used a scalemin " +
            "must also be defined.' />";
        /// <summary>
        /// Input description used only by the map formatter; its defaults match the fallbacks in
        /// BuildMap.
        /// </summary>
        public const string P_MAP = "<input name='region' desc='The region of the maps.' required=true values='africa,asia,europe,middle_east,south_america,usa,world' />" +
         "<input name='width' desc='The width of the chart.' default='440' />" +
         "<input name='height' desc='The height of the chart.' default='220' />" +
         "<input name='bgcolor' desc='The background (water) color of the map.' default='' />" +
         "<input name='startcolor' desc='The color to start at.' default='' />" +
         "<input name='endcolor' desc='The color to end at.' default='' />" +
         "<input name='offcolor' desc='The color to use for countries/states not colored.' default='FFFFFF' />" +
         "<input name='color#' desc='The list of states or countries to be colored.' />";
         
        /// <summary>
        /// Added only where BuildChart is called with useY true.
        /// </summary>
        public const string P_Y = "<input name='y#' desc='The Y values for the chart.' required=true />";

        /* Types of Charts to build */
        /// <summary>
        /// Chart 2D Pie
        /// </summary>
        public const string CHART_PIE2D = "p";
        /// <summary>
        /// Chart 3D PIe
        /// </summary>
        public const string CHART_PIE3D = "p3";
        /// <summary>
        /// Line Chart
        /// </summary>
        public const string CHART_LINE = "lc";
        /// <summary>
        /// Horizontal Bar Chart
        /// </summary>
        public const string CHART_BARH = "bhs";
        /// <summary>
        /// Vertical Bar Chart
        /// </summary>
        public const string CHART_BARV = "bvs";
        /// <summary>
        /// Scatter Chart
        /// </summary>
        public const string CHART_SCAT = "s";

        /// <summary>
        /// Builds the chart address as query parameters; throws RSBException when x is empty, or
        /// when useY is set and y is empty.
        /// </summary>
        public static string BuildChart(string chartType, RSBItem input, bool useY)
        {
            // chartType goes in as given, so callers pass one of the CHART_ constants.
            string url = "http://chart.apis.google.com/chart?cht=" + chartType;

            // Text encoding: series values are comma-joined and series are separated by '|', so
            // x=1,2 and y=3,4 give chd=t:1,2|3,4.
            url += "&chd=t:";

            // values the the X axis
            url += BuildOrd("x", input);
            // if the y axis is used
            if (useY)
            {
                // separator
                url += "|" + BuildOrd("y", input);
            }

            // chxt lists the axes and chxl their labels; the position of an axis in chxt is the
            // index its labels use in chxl.
            string ys = "&chxt=", labels = "&chxl=";

            // Index of the next ys axis
            int index = -1;

            // Handle User Y Axis Labels
            if (input.GetAttrCount("labelyleft") > 0)
            {
                // Add to list of y axises.
                ys += "y,";

                // Index of this axis
                labels += (++index) + ":|";
                // Pipe separated list of values for this axis
                labels += JoinAttrs("labelyleft", "|", input, true) + "|";
            }
            // The index is shared by all three axis blocks, so with only right and top present
            // they get 0 and 1, not 1 and 2.
            if (input.GetAttrCount("labelyright") > 0)
            {
                // Add to list of y axises.
                ys += "r,";

                // Index of this axis
                labels += (++index) + ":|";
                // Pipe separated list of values for this axis
                labels += JoinAttrs("labelyright", "|", input, true) + "|";
            }

            // Handle User X Axis Labels
            if (input.GetAttrCount("labelxtop") > 0)
            {
                // Add to list of axises.
                ys += "t,";

                // Index of this axis
                labels += (++index) + ":|";
                // Pipe separated list of values for this axis
                labels += JoinAttrs("labelxtop", "|", input, true) + "|";
            }

            // Process
            if (index >= 0)
            {
                // Strip off last separator..
                ys = ys.Substring(0, ys.Length - 1); // chxt
                // Drops the trailing '|' left after the last label group, as the line above drops
                // the trailing comma.
                labels = labels.Substring(0, labels.Length - 1); // chxl

                // Emitted only when at least one axis label was given; otherwise chxt and chxl are
                // left out.
                url += ys + labels;
            }

            // values of the x axis:
            if (input.GetAttrCount("label") > 0)
            {
                // Labels are URL-encoded but joined with a raw '|', so a '|' inside a label stays
                // escaped and does not split it.
                url += "&chl=" + JoinAttrs("label", "|", input, true);
            }

            // size of the chart
            string width = FormatterUtil.EmptyAttr(input.GetAttr("width"), "220");
            string height = FormatterUtil.EmptyAttr(input.GetAttr("height"), "100");
            // Size is width x height, 220x100 when neither is set, for example chs=220x100.
            url += "&chs="+width + "x" + height;

            /* OPTIONAL */
            // the value of the title attr
            string title = input.GetAttr("title");

            // if title isn't blank:
            if (!FormatterUtil.IsEmpty(title))
                url += "&chtt=" + FormatterUtil.URLEncode(title);

            // Scale bounds are added only when both are set; one without the other is ignored.
            string scalemin = input.GetAttr("scalemin");
            string scalemax = input.GetAttr("scalemax");

            /* OPTIONAL */
            // if the user has defined their own scales:
            if (!FormatterUtil.IsEmpty(scalemin) && !FormatterUtil.IsEmpty(scalemax))
                url += "&chds=" + scalemin + "," + scalemax;

            // Data values, scale bounds and size go into the address without encoding.
            return url;
        }
        /// <summary>
        /// Builds a map chart address; region defaults to usa and size to 440x220.
        /// </summary>
        public static string BuildMap(RSBItem input)
        {
            string url = "http://chart.apis.google.com/chart?cht=t";

            url += "&chtm=" + FormatterUtil.EmptyAttr(input.GetAttr("region"), "usa");

            string bgcolor = input.GetAttr("bgcolor");
            if (!FormatterUtil.IsEmpty(bgcolor))
                url += "&chf=bg,s," + bgcolor;

            // Width and height are written in two steps that together form chs=WxH.
            url += "&chs=" + FormatterUtil.EmptyAttr(input.GetAttr("width"), "440");
            url += "x" + FormatterUtil.EmptyAttr(input.GetAttr("height"), "220");

            string startcolor = input.GetAttr("startcolor");
            string endcolor = input.GetAttr("endcolor");
            string offcolor = FormatterUtil.EmptyAttr(input.GetAttr("offcolor"), "FFFFFF");
            // Color range is written only when the start and end colors are set, as
            // offcolor,startcolor,endcolor; offcolor defaults to FFFFFF.
            if (!(FormatterUtil.IsEmpty(startcolor) || FormatterUtil.IsEmpty(endcolor)))
                url += "&chco=" + offcolor + "," + startcolor + "," + endcolor;

            // build list of countries/states
            string values = "";
            // Each color entry is a region code appended without separators; every one gets a
            // matching data character from VPosition(i), so the two strings stay the same length.
            int l = input.GetAttrCount("color");
            if (l > 0)
            {
                url += "&chld=";
                for (int i = 0; i < l; i++)
                {
                    url += input.GetAttr("color", i);
                    values += FormatterUtil.VPosition(i);
                }
            }
            // With no color entries the data is a single '_', so no region is colored.
            if (values.Length <= 0)
                url += "&chd=s:_";
            else
                url += "&chd=s:" + values;

            return url;
        }
        /// <summary>
        /// Joins every value of attr with separator; returns an empty string when there are none.
        /// </summary>
        private static string JoinAttrs(string attr, string separator, RSBItem input, bool encode)
        {
            int l = input.GetAttrCount(attr);

            string result = "";
            for (int i = 0; i < l; i++)
            {
                if (i != 0)
                    result += separator;
                result += encode ? FormatterUtil.URLEncode(input.GetAttr(attr, i)) : input.GetAttr(attr, i);
            }
            return result;
        }
        /// <summary>
        /// Comma-joins the values of one data series without encoding and throws when it has none.
        /// </summary>
        private static string BuildOrd(string ord, RSBItem input)
        {
            int numOfDatapoints = input.GetAttrCount(ord);
            // '#x' is required.
            if (numOfDatapoints <= 0)
            {
                // The error name is built from the series name, for example "Nox" + "Values" for
                // x.
                throw new RSBException("No" + ord.ToLower() + "Values",
                    "Please provide at least one " + ord + " parameter.");
            }
            return JoinAttrs(ord, ",", input, false);
        }
    }
}
