using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;

namespace Print
{
   public static class PTextHelper
   {
      private static string[] formatOptions = new string[] { "[T|$", "[N|$", "[D|$" };

      /// <summary>
      /// Returns Variable Name
      /// </summary>
      public static string GetVariableName(string Text)
      {
         string[] t = Text.Substring(0, Text.Length - 1).Split('|');
         if ((Text.Length > 4) && (Array.IndexOf(formatOptions, Text.Substring(0, 4)) != -1))
         {
            return t[1];
         }
         return null;
      }

      /// <summary>
      /// Return the format
      /// </summary>
      public static string GetFormat(string Text)
      {
         string[] t = Text.Substring(0, Text.Length - 1).Split('|');
         if ((Text.Length > 4) && (Array.IndexOf(formatOptions, Text.Substring(0, 4)) != -1) && t.Length > 2)
         {
            return t[2];
         }
         return "";
      }

      public static string GetType(string Text)
      {
         string[] t = Text.Substring(0, Text.Length - 1).Split('|');
         if ((Text.Length > 4) && (Array.IndexOf(formatOptions, Text.Substring(0, 4)) != -1))
         {
            return t[0];
         }
         return "T";
      }

      public static List<string> WrapText(string Text, int CharacterPerLine)
      {
         return Text.wrap(CharacterPerLine, "").Split('\n').ToList();
      }

      private static string wrap(this string str, int maxLength, string prefix)
      {
         if (string.IsNullOrEmpty(str)) return "";
         if (maxLength <= 0) return prefix + str;
         List<string> strings = new List<string>();
         foreach (string split in str.Split("\n".ToCharArray()))
         {
            string line = split.Trim();
            do
            {
               string space = getLine(line, maxLength - prefix.Length);
               strings.Add(space);
               line = line.Substring(space.Length).Trim();
            } while (line.Length > 0);
         }
         return string.Join("\n" + prefix, strings.ToArray());
      }

      private static string getLine(string str, int maxLength)
      {
         if (str.Length <= maxLength) return str;
         for (int i = maxLength; i >= 0; --i)
         {
            if (char.IsWhiteSpace(str[i]))
               return str.Substring(0, i).TrimEnd();
         }
         return str.Substring(0, maxLength);
      }


      /// <summary>
      /// Check for Inline format. If exists, Font is updated.
      /// </summary>
      public static PFont InlineTextFormat(string Text, PFont Font)
      {
         int l = Text.ToUpper().IndexOf("[F|");
         int p = Text.IndexOf("]", l >= 0 ? l : 0);
         if (l > -1 && p > l)
         {
            var q = Text.Substring(l, p + 1 - l).ToUpper();
            var flags = System.Text.RegularExpressions.Regex.Replace(q, "S:[0-9]*|C:.{0,7}", ""); // B, I and U outside of size and colour
            if (flags.IndexOf("B") != -1)
            {
               Font.Bold = true;
            }
               
            if (flags.IndexOf("I") != -1)
            {
               Font.Italic = true;
            }
               
            if (flags.IndexOf("U") != -1)
            {
               Font.Underline = true;
            }
            if (q.IndexOf("S:") != -1)
            {
               decimal d = Font.Size;
               if (decimal.TryParse(new string(q.Substring(q.IndexOf("S:") + 2).TakeWhile(char.IsDigit).ToArray()), out d))
                  Font.Size = d;
            }
            if (q.IndexOf("C:") != -1)
            {
               Font.Color = q.Substring(q.IndexOf("C:") + 2, 7);
            }
            return Font;
         }
         return Font;
      }

      /// <summary>
      /// Check for Inline "[W|100]" format
      /// </summary>
      public static decimal? InlineWidthFormat(string Text, decimal? Width)
      {
         int l = Text.ToUpper().IndexOf("[W|");
         int p = Text.IndexOf("]", l >= 0 ? l : 0);
         if (l > -1 && p > l)
         {
            var q = Text.Substring(l, p + 1 - l).ToUpper();
            var r = q.Replace("[W|", "").Replace("]", "");
            decimal w;
            if (decimal.TryParse(r, out w))
               Width = w;
            Text = Text.Replace(q, "");
         }
         return Width;
      }

      /// <summary>
      /// Remove Inline format and update Text
      /// </summary>
      public static string RemoveInlineFormat(string Text)
      {
         int l = Text.ToUpper().IndexOf("[F|");
         int p = Text.IndexOf("]", l >= 0 ? l : 0);
         if (l > -1 && p > l)
         {
            var q = Text.Substring(l, p + 1 - l);
            Text = Text.Replace(q, "");
         }
         l = Text.ToUpper().IndexOf("[W|");
         p = Text.IndexOf("]", l >= 0 ? l : 0);
         if (l > -1 && p > l)
         {
            var q = Text.Substring(l, p + 1 - l);
            Text = Text.Replace(q, "");
         }
         return Text;
      }


      /// <summary>
      /// Return the variables found in Text
      /// </summary>
      public static List<string> getVariableList(string Text)
      {
         var xlist = new List<string>();
         int i1 = 0;
         int i2 = 0;
         for (int i = 0; i < formatOptions.Length; i++)
         {
            i1 = 0;
            i2 = 0;
            while (i1 != -1)
            {
               i1 = Text.IndexOf(formatOptions[i], i1);
               if (i1 != -1)
               {
                  i2 = Text.IndexOf("]", i1);
               if (i2 == -1) break;
                  xlist.Add(Text.Substring(i1, i2 + 1 - i1));
                  i1 = i2;
               }
            }
         }
         return xlist;
      }

      public static string ToText( string text, int? line, List<string> variableList, PageData pageData, bool setPrinted = false)
      {
         for (int i = 0; i < variableList.Count; i++)
         {
            var v = GetVariableName(variableList[i]);
            var f = GetFormat(variableList[i]);
            var t = !line.HasValue ? pageData.GetAsString(v, f) : pageData.GetAsString(v, line.Value, f);
            text = text.Replace(variableList[i], t);
            if (setPrinted)
            {
               pageData.IsPrinted(v, line);
            }
         }
         return text;
      }
      public static void Paint(System.Drawing.Graphics dc, PFont font, Alignment alignment, string text, int left, int top, int width, int height)
      {
         var sf = new StringFormat();
         if (!string.IsNullOrEmpty(text))
         {
            switch (alignment.Vertical.ToLower())
            {
               case "center":
               case "middle":
                  sf.LineAlignment = StringAlignment.Center;
                  break;
               case "top":
                  sf.LineAlignment = StringAlignment.Near;
                  break;
               case "bottom":
                  sf.LineAlignment = StringAlignment.Far;
                  break;
            }
            switch (alignment.Horizontal.ToLower())
            {
               case "center":
               case "middle":
                  sf.Alignment = StringAlignment.Center;
                  break;
               case "left":
                  sf.Alignment = StringAlignment.Near;
                  break;
               case "right":
                  sf.Alignment = StringAlignment.Far;
                  break;
            }
            text = text.Replace("\\n", "\n");
            text = text.Replace("<br/>", "\n");
            text = text.Replace("</br>", "\n");
            text = text.Replace("<br>", "\n");
            using (var brush = new System.Drawing.SolidBrush(font.SystemColor))
               dc.DrawString(text, font.SystemFont, brush, new RectangleF(left, top, width, height), sf);
         }
         sf.Dispose();
      }


      #region "XGraphics"

      public static Dictionary<string, decimal> Padding(string padding)
      {
         var nfi = System.Globalization.CultureInfo.InvariantCulture.Clone() as System.Globalization.CultureInfo;
         nfi.NumberFormat.NumberDecimalSeparator = ".";
         var splitPadding = padding.Split(' ');
         return new Dictionary<string, decimal>
         {
            { "left", decimal.Parse(splitPadding[0], nfi) },
            { "top", decimal.Parse(splitPadding[1], nfi) },
            { "right", decimal.Parse(splitPadding[2], nfi) },
            { "bottom", decimal.Parse(splitPadding[3], nfi) }
         };
      }
            
      public static void Paint(PdfSharp.Drawing.XGraphics xdc, PFont font, Alignment alignment, string text, int left, int top, int width, int height)
      {
         var sf = new PdfSharp.Drawing.XStringFormat();
         var tf = new PdfSharp.Drawing.Layout.XTextFormatter(xdc);
         if (!string.IsNullOrEmpty(text))
         {
            switch (alignment.Vertical.ToLower())
            {
               case "center":
               case "middle":
                  sf.LineAlignment = PdfSharp.Drawing.XLineAlignment.Center;
                  break;
               case "top":
                  sf.LineAlignment = PdfSharp.Drawing.XLineAlignment.Near;
                  break;
               case "bottom":
                  sf.LineAlignment = PdfSharp.Drawing.XLineAlignment.Far;
                  break;
            }
            switch (alignment.Horizontal.ToLower())
            {
               case "center":
               case "middle":
                  sf.Alignment = PdfSharp.Drawing.XStringAlignment.Center;
                  break;
               case "left":
                  sf.Alignment =PdfSharp.Drawing.XStringAlignment.Near;
                  break;
               case "right":
                  sf.Alignment = PdfSharp.Drawing.XStringAlignment.Far;
                  break;
            }
            text = text.Replace("\\n", "\n");
            text = text.Replace("<br/>", "\n");
            text = text.Replace("</br>", "\n");
            text = text.Replace("<br>", "\n");
            string[] lines = text.Split('\n');
            if (lines.Length>1)
            {
               float totalHeight = 0.0f;
               float yposition = 0.0f;
               for (int i1 = 0; i1 < lines.Length; i1++)
               {
                  PdfSharp.Drawing.XSize xsize = xdc.MeasureString(lines[i1], font.SystemFontPDF);
                  totalHeight += (float)xsize.Height;
               }
               if (sf.LineAlignment == PdfSharp.Drawing.XLineAlignment.Center)
               {
                  yposition = (height / 2) - (totalHeight / 2);
               }
               else if (sf.LineAlignment == PdfSharp.Drawing.XLineAlignment.Far)
               {
                  yposition = height - totalHeight;
               }
               else if (sf.LineAlignment == PdfSharp.Drawing.XLineAlignment.Near)
               {
                  yposition = 0;
               }

               for (int i1 = 0; i1 < lines.Length; i1++)
               {
                  PdfSharp.Drawing.XSize xsize = xdc.MeasureString(lines[i1], font.SystemFontPDF);
                  xdc.DrawString(lines[i1], font.SystemFontPDF, new PdfSharp.Drawing.XSolidBrush(PdfSharp.Drawing.XColor.FromArgb(font.SystemColor.ToArgb())), new PdfSharp.Drawing.XRect(left, top + yposition, width, (float)xsize.Height), sf);
                  yposition += (float)(xsize.Height);
               }
            }
            else
            {
               xdc.DrawString(text, font.SystemFontPDF, new PdfSharp.Drawing.XSolidBrush(PdfSharp.Drawing.XColor.FromArgb(font.SystemColor.ToArgb())), new PdfSharp.Drawing.XRect(left, top, width, height), sf);
            }            
         }
      }

      #endregion

   }
}
