/*
 * Writes each Debug message to the debugger output, the console, and a daily log file under Path
 * in a SYSTEM folder, then deletes the oldest log files beyond MaxFiles; any file error is
 * ignored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace HelperBasics.Logger
{
	public class OTLogger
	{
		public static string Path = "log";
		public static int MaxFiles = 30;

		public static void Debug(string text)
		{
			System.Diagnostics.Debug.WriteLine(text);
			Console.WriteLine(text);
			SaveToFile(text, null);
		}

		private static void SaveToFile(string text, int? shopId)
		{
			string saveDirectory = PathString(shopId);
			string saveFile = DateTime.Now.ToString("yyyy-MM-dd") + ".log";
			try
			{
				if (!Directory.Exists(saveDirectory))
				{
					Directory.CreateDirectory(saveDirectory);
				}
				File.AppendAllText(saveDirectory + saveFile, text + Environment.NewLine, Encoding.UTF8);
				RemoveFiles(shopId);
			}
			catch
			{
			}
		}

		private static string PathString(int? shopId)
		{
			// The returned folder ends with a separator, so a file name can be appended directly;
			// shopId 42 gives log/SHOP_00000042/.
			return Path + System.IO.Path.DirectorySeparatorChar + (shopId.HasValue ? shopId.Value.ToString("SHOP_00000000") : "SYSTEM_00000000") + System.IO.Path.DirectorySeparatorChar;
		}

		private static void RemoveFiles(int? shopId)
		{
			String[] files = Directory.GetFiles(PathString(shopId));
			// Names are yyyy-MM-dd.log, so sorting by name orders them by date; reversing puts the
			// newest first and leaves the oldest from index MaxFiles on.
			Array.Sort(files);
			Array.Reverse(files);
			if (files.Length > MaxFiles)
			{
				for (int i = MaxFiles; i < files.Length; i++)
				{
					File.Delete(files[i]);
				}
			}
		}
	}
}
