/*
 * Renders the attribute text as a distorted captcha image and either writes it as JPEG to a file
 * named by the single parameter or streams it to the current HTTP response. Format draws a hatched
 * background, shrinks a bold font until the measured text fits the width, warps the text path with
 * a random perspective, fills it, and scatters small noise ellipses. The image size and the Random
 * instance are per-object fields, so calls on one instance share one random sequence.
 */
using System;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace MelmeTro.Formatters
{
    public class captcha : SingleValueNotNullFormatter, RSBFormatter
    {
        /// <summary>
        /// The fixed 140 by 50 canvas drives every derived value below: font size, corner jitter
        /// and noise count.
        /// </summary>
        int width = 140;
        int height = 50;
        Random random = new Random();

        public string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | captcha([filename])]' desc='Returns a captcha image.  If the file name is not defined the result will be streamed.'>";
            strInfo += "<ns prefix='Graphic'    name='http://www.feedlib.example/formatters/graphics' />";
            strInfo += "<input name='filename' desc='The optional file name to write the image to.' />";
            strInfo += "<output desc='The captcha.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override string Format(string aval, string[] param)
        {
            string text = aval;
            String fname = "";
            // Only a parameter list of exactly one entry selects a file; zero, two or more
            // parameters leave fname empty and select streaming.
            if (param.Length == 1) fname = param[0];
            
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle rectDest = new Rectangle(0, 0, width, height);

            // Draw the background
            HatchBrush hatchBrushOut = new HatchBrush(HatchStyle.Weave, Color.DimGray, Color.White);
            graphics.FillRectangle(hatchBrushOut, rectDest);

            // Compute font size such that the text fills the image
            float flFontSize = height + 1;
            SizeF sizef;
            // The size starts at height + 1 = 51 and is decremented before each measurement, so
            // the first size tried is 50, stepping down by one until the text is no wider than 140
            // pixels.
            do
            {
                flFontSize--;
                Font f = new Font("Verdana", flFontSize, FontStyle.Bold);
                sizef = graphics.MeasureString(text, f);
            } while (sizef.Width > rectDest.Width);

            // Font to Use
            Font font = new Font("Verdana", flFontSize + 5, FontStyle.Bold);

            // The string will be centered
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;

            GraphicsPath graphicsPath = new GraphicsPath();
            graphicsPath.AddString(text, font.FontFamily, (int)font.Style, font.Size, rectDest, stringFormat);

            float flParts = 4.0f;

            // Each corner moves inward by up to a quarter of the canvas: random.Next(140) / 4
            // gives 0 to 34.75 horizontally and random.Next(50) / 4 gives 0 to 12.25 vertically.
            PointF[] aptfDest =	{
                                   new PointF(random.Next(rectDest.Width) / flParts, random.Next(rectDest.Height) / flParts),
                                   new PointF(rectDest.Width - random.Next(rectDest.Width) / flParts, random.Next(rectDest.Height) / flParts),
                                   new PointF(random.Next(rectDest.Width) / flParts, rectDest.Height - random.Next(rectDest.Height) / flParts),
                                   new PointF(rectDest.Width - random.Next(rectDest.Width) / flParts, rectDest.Height - random.Next(rectDest.Height) / flParts)
                               };

            Matrix matrix = new Matrix();
            matrix.Translate(0.0f, 0.0f);
            graphicsPath.Warp(aptfDest, rectDest, matrix, WarpMode.Perspective, 0.0f);

            // Draw the text
            hatchBrushOut = new HatchBrush(HatchStyle.LargeConfetti,
                Color.FromArgb(64, 64, 64), // Foreground
                Color.FromArgb(255, 255, 255)); // Background
            graphics.FillPath(hatchBrushOut, graphicsPath);

            int m = Math.Max(rectDest.Width, rectDest.Height);
            // The loop draws (int)(140 * 50 / 30) = 233 ellipses, and with m = 140 each side is
            // random.Next(2), so the noise marks are 0 or 1 pixel across.
            for (int i = 0; i < (int)(rectDest.Width * rectDest.Height / 30.0F); i++)
            {
                int x = random.Next(rectDest.Width);
                int y = random.Next(rectDest.Height);
                int w = random.Next(m / 50);
                int h = random.Next(m / 50);
                graphics.FillEllipse(hatchBrushOut, x, y, w, h);
            }

            font.Dispose();
            hatchBrushOut.Dispose();
            graphics.Dispose();

            if (fname.Equals(""))
            {
                // Streaming needs an HTTP context; without one a file name is required and an
                // RSBException is thrown.
                if(HttpContext.Current != null)
                {
                    bitmap.Save(HttpContext.Current.Response.OutputStream, ImageFormat.Jpeg);
                }else
                {
                    throw new RSBException("Captcha", "To use Captcha outside of web context, please provide a filename");
                }
                return ""; 
            }
            else
            {
                bitmap.Save(fname, ImageFormat.Jpeg);
                return "";
            }
        }

        /// <summary>
        /// Returns string.Concat over parts; key and check do not affect the result.
        /// </summary>
        internal static string Ⴅ(object[] parts, int key, int check)
        {
            return string.Concat(parts);
        }
    }
}
