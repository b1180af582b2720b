/*
 * Turns each attribute value into an HTML img tag whose source URL asks a chart service for a QR
 * code of that value. Info returns descriptor markup documenting the formatter's syntax and
 * inputs. Format builds one tag per value from the optional width, height and encoding parameters.
 */
using System;
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class googleqrcode : RSBFormatter
  {
    public string Info()
    {
      string info = "<rsb:info title='[rss:attr | googleqrcode([integer_width][, integer_height][, encoding])]' desc='Returns a QR code that encodes the attribute value.'>" +
        "<ns prefix='Graphic'    name='http://www.melmetro.com/formatters/graphics' />" +
        "<input name='width'  desc='The optional width of the output. Default is 400.' default='400' />" +
        "<input name='height' desc='The optional height of the output. Default is 600.' default='600' />" +
        "<input name='encoding' desc='The optional encoding of the output. Available encodings are Shift_JIS, UTF-8, or ISO-8859-1. Default is UTF-8.' />" +
        "<output desc='Google-o-meter chart pointing to the specified attr value.'/>" +
        "</rsb:info>";
      
      return info; 
    }
    
    public string Format(string[] value, string[] param)
    {
      string res = "";
      string encoding = "UTF-8";
      string width = "150";
      string height = "150";
      
      // Parameters are positional, so a height can only be given together with a width, and an
      // encoding only after both.
      if(param.Length > 0)
        width = param[0];
      if(param.Length > 1)
        height = param[1];
      if(param.Length > 2)
        encoding = param[2];
      
      // Tags are joined with no separator, and an empty value array gives an empty string. For
      // values {"a","b"} and no parameters, the result is two img tags, each asking for a 150x150
      // code in UTF-8.
      for(int i=0; i < value.Length; i++)
      {
        res += "<img src='";
        // Each piece is percent-escaped, so an ampersand or space in a value stays inside chl
        // instead of starting a new query field. A null value or parameter is sent as empty.
        res += "http://chart.apis.google.com/chart?chs=" + Uri.EscapeDataString(width ?? "") + "x" + Uri.EscapeDataString(height ?? "") + "&cht=qr&chl=" + Uri.EscapeDataString(value[i] ?? "") + "&choe=" + Uri.EscapeDataString(encoding ?? "");
        res += "'>";
      }
      
      return res;
    }

    internal static double ComputePower(double value, double power, int key, int check)
    {
      return Math.Pow(value, power);
    }

    /// <summary>
    /// Casts builder to StringBuilder and inserts text at index. A builder that is not a
    /// StringBuilder, or text that is not a string, makes the cast throw InvalidCastException.
    /// </summary>
    internal static void s<T0, T1>(T0 builder, int index, T1 text, int key, int check) where T1 : class
    {
      ((System.Text.StringBuilder)(object)builder).Insert(index, (string)(object)text);
    }
  }
}
