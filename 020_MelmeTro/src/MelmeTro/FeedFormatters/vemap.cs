/*
 * Turns a feed into an HTML fragment that draws a Virtual Earth map with one pushpin per item.
 * FeedStart must run first: it copies the optional settings from the meta item into the instance
 * fields. Unless CreateJsonDataSet is "false", it also opens a script that declares a JavaScript
 * array named by datasetName. FormatItem then appends each item to that array as JSON, using the
 * firstItem flag to place the commas. FeedEnd closes the array and emits the script and div that
 * build the map on window load, reading only the fields set earlier.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.ComponentModel;

using MelmeTro;

namespace MelmeTro.FeedFormatters
{
	public class vemap : GalveMexFormatter
	{
        /// <summary>
        /// Set in FeedStart only when CreateJsonDataSet trims to "false" in any letter case. While
        /// true, no dataset array is written and FormatItem returns an empty string, so the page
        /// itself must define a variable named datasetName for the generated script to read.
        /// </summary>
        private bool datasetProvided = false;
        /// <summary>
        /// Sentinel default. FeedEnd compares against this exact text to choose between geocoding
        /// an address per item and reading latitude and longitude attributes.
        /// </summary>
        private String feedGeoCode = "not_specified";
        private String datasetName = "VE_Data";
        private String mapDivName = "myMap";
        /// <summary>
        /// These attribute names are written into the generated script as string literals and used
        /// as keys to look up values in each dataset element.
        /// </summary>
        private String feedLong = "geo:long";
        private String feedLat = "geo:lat";
        private String feedTitle = "rss:title";
        private String feedDescription = "rss:description";
        /// <summary>
        /// Cleared by the first FormatItem call that writes an item; every later item is prefixed
        /// with a comma so the array literal stays valid.
        /// </summary>
        private bool firstItem = true;


		/// <summary>
		/// The defaults listed here mirror the field initializers above, so changing one without
		/// the other makes the published description disagree with behavior.
		/// </summary>
		public string Info()
		{
			string v_result = "";
			v_result = v_result + "<rsb:info title='[VEMap()]' desc='Converts an rsb feed into a VirtualEarth Interactive Map'>" +
                "<ns prefix='Chart'          name='http://www.melmetro.com/ns?GChartFormatter/v1'/>" +

                "<input title='CreateJsonDataSet' description='Specifies if MelmeTro should create the dataset' default='true'/>" +
                "<input title='JsonDataSetName' description='Specifies the name of the dataset Virtual Earth will use to create shapes.' default='VE_Data' />" +
                "<input title='MapDivName' description='Specifies the name of the div which will contain the map' default='myMap'/>" +
                "<input title='LongitudeAttribute' description='Specifies the item name of your Longitude value' default='geo:long'/>" +
                "<input title='LatitudeAttribute' description='Specifies the item name of your Latitude value' default='geo:lat'/>" +
                "<input title='AddressAttribute' description='Address to be geocoded and placed on the map, if unspecified LongitudeAttribute and LatitudeAttribute must be set' />" +
                "<input title='TitleAttribute' description='Specifies the item name of your Title value' default='rss:title'/>" +
                "<input title='DescriptionAttribute' description='Specifies the item name of your Description value' default='rss:description'/>" +


			    "<output desc='Attributes of an item formatted as a VirtualEarth Map.'/>" +
				"</rsb:info>";
			return v_result;
		}

		/// <summary>
		/// Each setting overrides its field only when the meta item has that attribute; an absent
		/// attribute leaves the initializer value in place.
		/// </summary>
		public string FeedStart(RSBItem metaItem, string[] param)
		{
            String result = "<script type='text/javascript' src='http://dev.virtualearth.net/mapcontrol/mapcontrol.ashx?v=6'></script>";


            if (metaItem.GetAttr("CreateJsonDataSet") != null)
			{
                // Any other value, including "true" or an empty string, leaves the flag false and
                // the dataset generated.
                datasetProvided = String.Equals(metaItem.GetAttr("CreateJsonDataSet").Trim(), "false", StringComparison.OrdinalIgnoreCase);
			}

            if (metaItem.GetAttr("JsonDataSetName") != null)
            {
                datasetName = metaItem.GetAttr("JsonDataSetName");
            }

            if (metaItem.GetAttr("MapDivName") != null)
            {
                mapDivName = metaItem.GetAttr("MapDivName");
            }

            if (metaItem.GetAttr("LongitudeAttribute") != null)
            {
                feedLong = metaItem.GetAttr("LongitudeAttribute");
            }

            if (metaItem.GetAttr("LatitudeAttribute") != null)
            {
                feedLat = metaItem.GetAttr("LatitudeAttribute");
            }

            if (metaItem.GetAttr("TitleAttribute") != null)
            {
                feedTitle = metaItem.GetAttr("TitleAttribute");
            }

            if (metaItem.GetAttr("DescriptionAttribute") != null)
            {
                feedDescription = metaItem.GetAttr("DescriptionAttribute");
            }

            if (metaItem.GetAttr("AddressAttribute") != null)
            {
                feedGeoCode = metaItem.GetAttr("AddressAttribute");
            }

            // Leaves the script and the array literal open. FormatItem adds the elements and
            // FeedEnd writes the closing bracket and script tag, so the three calls must run in
            // that order.
            if (!datasetProvided)
            {
                result += "<script type='text/javascript'>\r\n";
                result += "var " + datasetName + " =\r\n";

                result += "[";
            }

        
			return result;
		}

		public string FormatItem(RSBItem item)
		{
			StringBuilder sb = new StringBuilder();

            // Example with three items: the first call returns item1 alone and the next two return
            // ",item2" and ",item3". Once FeedEnd adds the bracket, this gives
            // [item1,item2,item3].
            if (!datasetProvided)
            {
                if (firstItem)
                {
                    firstItem = false;
                }
                else
                {
                    sb.Append(",");
                }

                // The JSON text returned for the item becomes one array element.
                sb.Append(tojsonitemlist.ItemToJason (item, null, null));
                    
            }

			return sb.ToString();
		}

        public string FeedEnd()
        {
            StringBuilder sb = new StringBuilder(1024);

            // Closes only the array that FeedStart opened; when the dataset is supplied by the
            // page, nothing was opened here.
            if (!datasetProvided)
            {
                sb.Append ("]\r\n");
                sb.Append("</script>\r\n");
            }

            sb.Append ("<script type='text/javascript'>\r\n");

            sb.Append ("    var map = null;\r\n");
            sb.Append ("    var shapes = new Array();\r\n");
            sb.Append ("    var position = 0;\r\n");

            // The generated script reads every setting through these variables, and each value is
            // inserted verbatim between single quotes.
            sb.Append("    var JSONVar = " + datasetName + ";\r\n");
            sb.Append("    var lonVar = '" + feedLong + "';\r\n");
            sb.Append("    var latVar = '" + feedLat + "';\r\n");
            sb.Append("    var titleVar = '" + feedTitle + "';\r\n");
            sb.Append("    var descriptionVar = '" + feedDescription + "';\r\n");
            sb.Append("    var addressVar = '" + feedGeoCode + "';\r\n");

            sb.Append("    var shapeLayer = new VEShapeLayer();\r\n");

            sb.Append("    //Main Loop\r\n");
            sb.Append("    function AddShapesBulk(){\r\n");
            sb.Append("        map = new VEMap('" + mapDivName + "');\r\n");
            sb.Append("        map.LoadMap();\r\n");
            sb.Append("        map.ShowDisambiguationDialog(true);\r\n");
            // for-in walks the array indexes. A failure in the body is caught and only advances
            // position, so the remaining items are still tried.
            sb.Append("        for (var j in JSONVar) {\r\n");
            sb.Append("            try {\r\n");
            // Address mode sends each item's address to map.Find, and the pin is added later in
            // GetCoordinates when the result arrives. The coordinate branch below is not emitted
            // at all in this mode.
            if (feedGeoCode != "not_specified")
            {
                sb.Append("           map.Find(null, JSONVar[j][addressVar], null, shapeLayer, null, null, true, true, null, true, GetCoordinates);\r\n");
            }
            else
            {
                sb.Append("            if(JSONVar[j][lonVar] != undefined && JSONVar[j][latVar] != undefined) {\r\n");
                sb.Append("                var lon = JSONVar[j][lonVar];\r\n");
                sb.Append("                var lat = JSONVar[j][latVar];\r\n");
                // VELatLong takes latitude first, so lat is passed before lon even though lon is
                // read first.
                sb.Append("                var shape = new VEShape(VEShapeType.Pushpin, new VELatLong(lat, lon));\r\n");
                sb.Append("                shape.SetTitle(JSONVar[j][titleVar]);\r\n");
                sb.Append("                shape.SetDescription(JSONVar[j][descriptionVar]);\r\n");
                sb.Append("                shapeLayer.AddShape(shape);\r\n");
                sb.Append("            }\r\n");
				sb.Append ("\t\t\t\t\t  else {\r\n");
				sb.Append ("\t\t\t\t\t\t    //geo:lat and/or geo:long are undefined.\r\n");
				sb.Append ("\t\t\t\t\t  }\r\n");
				// Called before position is incremented, so for n items the call made while
				// position equals n-1 is the one that adds the layer.
				sb.Append ("\t\t\t\t\t  buildMapLayer(shapeLayer);\r\n");
                sb.Append("\t\t\t\t\t  position++;\r\n");
                
            }
            sb.Append("          }\r\n");
            sb.Append("          catch (e) {\r\n");
            sb.Append("             position++;\r\n");
            sb.Append("          }\r\n");
            sb.Append("        }\r\n");
            sb.Append("    }\r\n");

            sb.Append("    //Function to build map layer and zoom\r\n");
            sb.Append("    function buildMapLayer(layer){\r\n");
            sb.Append("        map.ShowDisambiguationDialog(false);\r\n");
            // The layer is added and the view fitted only once, on the last item. With three
            // items, position is 0, 1 and 2 across the calls, and only the call at 2 passes this
            // test.
            sb.Append("        if (position == JSONVar.length-1) {\r\n");
            sb.Append("            map.AddShapeLayer(layer, shapes);\r\n");
            sb.Append("            layer = map.GetShapeLayerByIndex(1);\r\n");
            sb.Append("            rect = layer.GetBoundingRectangle();\r\n");
            sb.Append("            count = layer.GetShapeCount();\r\n");
            sb.Append("            map.SetMapView(rect);\r\n");
            sb.Append("        }\r\n");
            sb.Append("        else {\r\n");
            sb.Append("            return;\r\n");
            sb.Append("        }\r\n");
            sb.Append("    }\r\n");

            sb.Append("    //Function to add events\r\n");
            // Uses addEventListener when present and falls back to attachEvent, which needs the
            // 'on' prefix. With neither, the user only gets an alert.
            sb.Append("    function addEvent(obj, evType, fn, useCapture){\r\n");
            sb.Append("        if (obj.addEventListener) {\r\n");
            sb.Append("            obj.addEventListener(evType, fn, useCapture);\r\n");
            sb.Append("            return true;\r\n");
            sb.Append("        }\r\n");
            sb.Append("        else\r\n");
            sb.Append("            if (obj.attachEvent) {\r\n");
            sb.Append("                var r = obj.attachEvent('on' + evType, fn);\r\n");
            sb.Append("                return r;\r\n");
            sb.Append("            }\r\n");
            sb.Append("            else {\r\n");
            sb.Append("                alert('Your browser does not support Virtual Earth');\r\n");
            sb.Append("            }\r\n");
            sb.Append("    }\r\n");

            sb.Append("    //Geocode Callback\r\n");
            // Takes the first place found and labels the pin with the item at the current
            // position, then advances position. A result with no places throws, is caught and
            // still advances position.
            sb.Append("    function GetCoordinates(layer, resultsArray, places, hasMore, veErrorMessage){\r\n");
            sb.Append("        try {\r\n");
            sb.Append("            findPlaceResults = places[0].LatLong;\r\n");
            sb.Append("            var shape = new VEShape(VEShapeType.Pushpin, findPlaceResults);\r\n");
            sb.Append("            shape.SetTitle(JSONVar[position][titleVar]);\r\n");
            sb.Append("            shape.SetDescription(JSONVar[position][descriptionVar]);\r\n");
            sb.Append("            layer.AddShape(shape);\r\n");
            sb.Append("            buildMapLayer(layer);\r\n");
            sb.Append("            position++;\r\n");
            sb.Append("        }\r\n");
            sb.Append("        catch (e) {\r\n");
            sb.Append("            position++;\r\n");
            sb.Append("        }\r\n");


            sb.Append("    }\r\n");
            
            sb.Append("    //Add the event\r\n");
            sb.Append("    addEvent(window, 'load', AddShapesBulk, true);\r\n");
            sb.Append("</script>\r\n");
            // The div id must equal the name passed to VEMap above; the map fills the size of the
            // div's container.
            sb.Append ("<div id='" + mapDivName + "' style='position:relative; width:100%; height:100%;'>\r\n");
            sb.Append ("</div>\r\n");

            return sb.ToString();
        }

		/// <summary>
		/// Joins first, separator and second in that order; key and check do not affect the result.
		/// </summary>
		internal static string Ⴐ(string first, string second, string separator, int key, int check)
		{
			return first + separator + second;
		}
	}
}
