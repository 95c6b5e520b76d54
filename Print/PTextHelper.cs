/*
 * Parses and renders the inline markup of print text. Variable tokens have the shape
 * "[T|$name|format]", with N or D in place of T. Font tokens start with "[F|" and width tokens
 * with "[W|". getVariableList collects the variable tokens, ToText swaps them for values from
 * PageData, and the Inline* methods read the font and width tokens, which RemoveInlineFormat then
 * strips. Word wrapping breaks a string into lines of a given width, and the two Paint overloads
 * draw the final text with alignment through either System.Drawing or PdfSharp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;

namespace Print
{
   public static class PTextHelper
   {
      /// <summary>
      /// Four-character prefixes that mark variable tokens; the token type is the letter between
      /// "[" and "|", and the value name starts with "$".
      /// </summary>
      private static string[] formatOptions = new string[] { "[T|$", "[N|$", "[D|$" };

      /// <summary>
      /// Returns Variable Name
      /// </summary>
      public static string GetVariableName(string Text)
      {
         // Drops the closing bracket before splitting, so "[N|$Total|0.00]" gives "[N", "$Total"
         // and "0.00"; Text must be non-empty because this runs before the length check.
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
         // The format part is optional: "[T|$Name]" splits into only two parts and yields an empty
         // string.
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
            // Returns the first part with its bracket, e.g. "[N" for "[N|$Total]"; text that is
            // not a token gets "T".
            return t[0];
         }
         return "T";
      }

      public static List<string> WrapText(string Text, int CharacterPerLine)
      {
         // Uses an empty prefix, so the joined result splits back into exactly the wrapped lines.
         return Text.wrap(CharacterPerLine, "").Split('\n').ToList();
      }

      /// <summary>
      /// Keeps existing line breaks, trims each input line and cuts it into pieces via getLine;
      /// blank input lines survive as empty entries, and the prefix is put before every line but
      /// the first.
      /// </summary>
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
               string part = getLine(line, maxLength - prefix.Length);
               strings.Add(part);
               // The leftover is trimmed so the next piece does not start with the space it was
               // broken at.
               line = line.Substring(part.Length).Trim();
            } while (line.Length > 0);
         }
         return string.Join("\n" + prefix, strings.ToArray());
      }

      /// <summary>
      /// Breaks at the last whitespace at or before maxLength, e.g. "hello world foo" with 8 gives
      /// "hello", then "world", then "foo"; a word with no whitespace is hard-cut at maxLength.
      /// </summary>
      private static string getLine(string str, int maxLength)
      {
         if (str.Length <= maxLength) return str;
         // Starting at maxLength itself is valid because str is longer than maxLength here, and it
         // lets a space just past the limit end a full-width line.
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
         // Only the first "[F|...]" token is read, and the search is case-insensitive.
         int start = Text.ToUpper().IndexOf("[F|");
         int end = Text.IndexOf("]", start >= 0 ? start : 0);
         if (start > -1 && end > start)
         {
            var format = Text.Substring(start, end + 1 - start).ToUpper();
            // Strips "S:digits" and "C:" with up to seven following characters, so letters inside
            // a size or colour value do not act as flags; "[F|B S:12 C:#FF0000]" leaves only B.
            var flags = System.Text.RegularExpressions.Regex.Replace(format, "S:[0-9]*|C:.{0,7}", ""); // B, I and U outside of size and colour
            // Flags only switch styles on and never clear what the font already has.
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
            if (format.IndexOf("S:") != -1)
            {
               decimal size = Font.Size;
               // Reads the digits right after "S:"; with no digits the parse fails and the size
               // stays as it was.
               if (decimal.TryParse(new string(format.Substring(format.IndexOf("S:") + 2).TakeWhile(char.IsDigit).ToArray()), out size))
                  Font.Size = size;
            }
            if (format.IndexOf("C:") != -1)
            {
               // Takes exactly seven characters after "C:" (such as "#FF0000"), uppercased because
               // format is, so at least seven characters must follow "C:" in the text.
               Font.Color = format.Substring(format.IndexOf("C:") + 2, 7);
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
         // Reads the first "[W|n]" token; for "[W|100]" Width becomes 100, and a missing or
         // non-numeric value returns Width unchanged.
         int start = Text.ToUpper().IndexOf("[W|");
         int end = Text.IndexOf("]", start >= 0 ? start : 0);
         if (start > -1 && end > start)
         {
            var format = Text.Substring(start, end + 1 - start).ToUpper();
            var widthText = format.Replace("[W|", "").Replace("]", "");
            decimal w;
            if (decimal.TryParse(widthText, out w))
               Width = w;
            Text = Text.Replace(format, "");
         }
         return Width;
      }

      /// <summary>
      /// Remove Inline format and update Text
      /// </summary>
      public static string RemoveInlineFormat(string Text)
      {
         // Removes the font token first, then searches for the width token in the already
         // shortened text; Replace drops every identical copy of each token.
         int start = Text.ToUpper().IndexOf("[F|");
         int end = Text.IndexOf("]", start >= 0 ? start : 0);
         if (start > -1 && end > start)
         {
            var format = Text.Substring(start, end + 1 - start);
            Text = Text.Replace(format, "");
         }
         start = Text.ToUpper().IndexOf("[W|");
         end = Text.IndexOf("]", start >= 0 ? start : 0);
         if (start > -1 && end > start)
         {
            var format = Text.Substring(start, end + 1 - start);
            Text = Text.Replace(format, "");
         }
         return Text;
      }


      /// <summary>
      /// Return the variables found in Text
      /// </summary>
      public static List<string> getVariableList(string Text)
      {
         // Results come grouped by prefix in formatOptions order, not by position in Text, and
         // repeated tokens are listed again.
         var variables = new List<string>();
         int start = 0;
         int end = 0;
         for (int i = 0; i < formatOptions.Length; i++)
         {
            start = 0;
            end = 0;
            while (start != -1)
            {
               start = Text.IndexOf(formatOptions[i], start);
               if (start != -1)
               {
                  end = Text.IndexOf("]", start);
               // A token without a closing bracket ends the scan for that prefix.
               if (end == -1) break;
                  variables.Add(Text.Substring(start, end + 1 - start));
                  start = end;
               }
            }
         }
         return variables;
      }

      /// <summary>
      /// Passing no line uses the non-line lookup on pageData; Replace swaps every copy of a token
      /// at once, so a repeat in variableList finds nothing left but still triggers the lookup and
      /// IsPrinted again.
      /// </summary>
      public static string ToText( string text, int? line, List<string> variableList, PageData pageData, bool setPrinted = false)
      {
         for (int i = 0; i < variableList.Count; i++)
         {
            var variable = GetVariableName(variableList[i]);
            var format = GetFormat(variableList[i]);
            var value = !line.HasValue ? pageData.GetAsString(variable, format) : pageData.GetAsString(variable, line.Value, format);
            text = text.Replace(variableList[i], value);
            if (setPrinted)
            {
               pageData.IsPrinted(variable, line);
            }
         }
         return text;
      }
      public static void Paint(System.Drawing.Graphics dc, PFont font, Alignment alignment, string text, int left, int top, int width, int height)
      {
         var sf = new StringFormat();
         if (!string.IsNullOrEmpty(text))
         {
            // Alignment names are matched case-insensitively, "middle" is a synonym for "center",
            // and unknown names keep the StringFormat default.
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
            // The two-character sequence backslash-n and the three br tag spellings all become
            // real newlines.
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

      /// <summary>
      /// Expects exactly four values separated by single spaces in left, top, right, bottom order,
      /// e.g. "1.5 2 0 3"; fewer parts or a bad number throws.
      /// </summary>
      public static Dictionary<string, decimal> Padding(string padding)
      {
         var nfi = System.Globalization.CultureInfo.InvariantCulture.Clone() as System.Globalization.CultureInfo;
         // Forces "." as the decimal separator so parsing does not depend on the machine culture.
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
            // Multi-line text is laid out one line at a time, stacking lines by their measured
            // heights inside the box.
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
                  // Centres the stacked block; with height 100 and three lines of 12, totalHeight
                  // is 36 and drawing starts at 50 - 18 = 32, while bottom alignment would start
                  // at 64. height / 2 is integer division.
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
                  // Each line gets its own rectangle as tall as that line, so sf still sets
                  // horizontal alignment while vertical placement comes from yposition.
                  xdc.DrawString(lines[i1], font.SystemFontPDF, new PdfSharp.Drawing.XSolidBrush(PdfSharp.Drawing.XColor.FromArgb(font.SystemColor.ToArgb())), new PdfSharp.Drawing.XRect(left, top + yposition, width, (float)xsize.Height), sf);
                  yposition += (float)(xsize.Height);
               }
            }
            else
            {
               // A single line is drawn in the full box and positioned by sf alone.
               xdc.DrawString(text, font.SystemFontPDF, new PdfSharp.Drawing.XSolidBrush(PdfSharp.Drawing.XColor.FromArgb(font.SystemColor.ToArgb())), new PdfSharp.Drawing.XRect(left, top, width, height), sf);
            }            
         }
      }

      #endregion

   }
}
