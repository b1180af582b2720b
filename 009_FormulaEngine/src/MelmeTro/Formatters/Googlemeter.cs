/*
 * Builds one HTML img tag per attribute value, each requesting a Google-o-meter chart from the
 * Google Chart API with the value as the pointer position. The first parameter overrides the
 * label, and the second and third set width and height. Every query value is escaped by
 * encodeQueryValue before insertion into the single-quoted src attribute.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace MelmeTro.Formatters
{
  public class googlemeter : RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | googlemeter([label][, width][, height])]' desc='Returns a Google-o-meter chart pointing to the specified attr value.'>" + Core.FGRAPHICSNS + "<input name='label'  desc='Chart Label' default='' /><input name='width'  desc='The width of the chart.' default='400' /><input name='height' desc='The height of the chart.' default='600' /><output desc='Google-o-meter chart pointing to the specified attr value.'/></rsb:info>";
    }


    public string Format(string[] value, string[] param)
    {
      string qrCode = "";

      // Width and height fall back to 225 by 125 pixels when their parameters are absent.
      string width = "225";
      string height = "125";

      // Size parameters start at index 1 because index 0 holds the label.
      if (param.Length > 1)
        width = param[1];
      if (param.Length > 2)
        height = param[2];

      for (int i = 0; i < value.Length; i++)
      {
        // Without a label parameter, each chart is labelled with its own value plus a percent
        // sign, so value 42 gives "42%". A supplied label is used for every chart.
        string label = value[i] + "%";
        
        if (param.Length > 0)
          label = param[0];
        
        qrCode += "<img src='";
        qrCode += "http://chart.apis.google.com/chart?chs=" + encodeQueryValue(width) + "x" + encodeQueryValue(height) + "&cht=gom&chd=t:" + encodeQueryValue(value[i]) + "&chl=" + encodeQueryValue(label);
        qrCode += "'>";
      }

      return qrCode;
    }

    private static string encodeQueryValue(string s)
    {
      // Null becomes empty, and apostrophes are forced to %27 so escaped values cannot break out
      // of the single-quoted src attribute.
      return s == null ? "" : Uri.EscapeDataString(s).Replace("'", "%27");
    }
    #endregion
  }
} //end of namespace
