/*
 * Builds one HTML img tag per attribute value, each pointing at the Google Chart API QR code
 * endpoint. The size, content and output encoding go into the query string. Format fills width,
 * height and encoding from the positional parameters. Every query value passes through
 * encodeQueryValue before it is placed inside the single-quoted src attribute.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace MelmeTro.Formatters
{
  public class googleqrcode : RSBFormatter
  {
    #region RSBFormatter Members

    public string Info()
    {
      return "<rsb:info title='[rss:attr | googleqrcode([width][, height][, encoding])]' desc='Returns a QR Code that encodes the attribute value.'>" + Core.FGRAPHICSNS + "<input name='width'  desc='The width of the chart.' default='400' /><input name='height' desc='The height of the chart.' default='600' /><input name='encoding' desc='Specifies how the output is encoded. Available encodings are Shift_JIS, UTF-8, or ISO-8859-1' /><output desc='Google-o-meter chart pointing to the specified attr value.'/></rsb:info>";
    }


    public string Format(string[] value, string[] param)
    {
      string qrCode = "";

      string encoding = "UTF-8";
      // When the matching parameter is absent, the code uses 150 by 150 pixels and UTF-8.
      string width = "150";
      string height = "150";

      // Parameters are positional, so a height cannot be given without a width. param must not be
      // null, because its Length is read directly.
      if(param.Length > 0)
          width = param[0];
      if (param.Length > 1)
        height = param[1];
      if(param.Length > 2)
          encoding = param[2];

      // With an empty value array the loop never runs and the result is an empty string.
      for (int i = 0; i < value.Length; i++)
      {
        qrCode += "<img src='";
        qrCode += "http://chart.apis.google.com/chart?chs=" + encodeQueryValue(width) + "x" + encodeQueryValue(height) + "&cht=qr&chl=" + encodeQueryValue(value[i]) + "&choe=" + encodeQueryValue(encoding);
        qrCode += "'>";
      }

      return qrCode;
    }

    private static string encodeQueryValue(string s)
    {
      // Null becomes an empty query value. Any apostrophe left by EscapeDataString is replaced
      // with %27, so it cannot close the single-quoted src attribute.
      return s == null ? "" : Uri.EscapeDataString(s).Replace("'", "%27");
    }
    #endregion
  }
} //end of namespace
