/*
 * Parses delimited key/value text such as "a=1,b=2," into a case-insensitive table, reads entries
 * back as strings or numbers with a fallback default, and writes the table back out as text.
 * Reparse fills the table from text, the Insert overloads add or replace single entries, and
 * fullString rebuilds the text in sorted order. Because of that sorting, two instances holding the
 * same pairs give the same string, and CompareTo orders instances by that string.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Net.Sockets;
using Microsoft.Win32;

namespace GlobalFunctions
{
	public class ParameterString: IComparable
	{
		/// <summary>
		/// Created on first use and then cached in _culture, so numbers are written and read with
		/// '.' decimals whatever the machine settings are.
		/// </summary>
		private System.Globalization.CultureInfo culture
		{//use culture to always save in Unitied States format.
			get
			{
				if(null == _culture) _culture = new System.Globalization.CultureInfo("en-US");
				return _culture;
			}
		}
		private System.Globalization.CultureInfo _culture;
		/// <summary>
		/// By default, '=' splits a key from its value and ',' ends each pair.
		/// </summary>
		private char sepChar = '=', delChar = ',';
		public Hashtable parsedString = CollectionsUtil.CreateCaseInsensitiveHashtable();
		public ParameterString(string init)
		{
			Reparse(init);
		}
		public ParameterString(char sep, char delim)
		{
			sepChar = sep;
			delChar = delim;
		}
		public ParameterString(string init, char sep, char delim)
		{
			sepChar = sep;
			delChar = delim;
			Reparse(init);
		}
		/// <summary>
		/// Clears the table first, so earlier contents are replaced. A piece with no separator is
		/// skipped. Only the first separator splits a piece, so "k=x=y" stores "x=y". A repeated
		/// key keeps its last value, so "a=1,a=2" gives a -&gt; "2".
		/// </summary>
		private void Reparse(string str)
		{
			string[] unparsed = str.Split(delChar);
			parsedString.Clear();
			for(int x=0; x<unparsed.GetLength(0) ; x++)
			{
				int separatorAt = unparsed[x].IndexOf(sepChar);
				if(-1!=separatorAt)
				{
					string key = unparsed[x].Substring(0,separatorAt);
					if(parsedString.ContainsKey(key)) parsedString.Remove(key);
					parsedString.Add(key,unparsed[x].Substring(separatorAt+1));
					key=null;//don'tneed
				}
			}
		}
		public string GetStrValue(string param, string dflt = null)
		{
			string retVal = dflt;
			try
			{
				if(parsedString.ContainsKey(param))
					retVal = (string)parsedString[param];
			}
			catch
			{retVal = dflt;}
			return retVal;
		}
		/// <summary>
		/// Returns dflt when the key is missing or its value does not convert, for example "40000",
		/// which overflows a 16-bit integer.
		/// </summary>
		public short GetIntValue(string param, short dflt = 0)
		{
			short retVal = dflt;
			try
			{
				if(parsedString.ContainsKey(param))
					retVal = Convert.ToInt16((string)parsedString[param],culture);
			}
			catch
			{retVal = dflt;}
			return retVal;
		}
		public int GetInt32Value(string param, int dflt = 0)
		{
			int retVal = dflt;
			try
			{
				if(parsedString.ContainsKey(param))
					retVal = Convert.ToInt32((string)parsedString[param],culture);
			}
			catch
			{retVal = dflt;}
			return retVal;
		}
		public decimal GetDecimalValue(string param, decimal dflt)
		{
			decimal retVal = dflt;
			try
			{
				if(parsedString.ContainsKey(param))
					retVal = Convert.ToDecimal((string)parsedString[param],culture);
			}
			catch
			{retVal = dflt;}
			return retVal;
		}
		public bool Insert(string param, string val)
		{
			// Turns separator and delimiter characters into '-' and '.', so the value cannot split
			// into extra pairs when reparsed. Returns true when an existing entry was replaced.
			string safe = val.Replace(sepChar,'-').Replace(delChar,'.');
			bool rtn = parsedString.ContainsKey(param);
			if(rtn) parsedString[param]=safe; else parsedString.Add(param,safe);
			safe = null;
			return rtn;
		}
		public bool Insert(string param, float val, int nDecimals)
		{
			// "F" plus the digit count gives fixed-point text, so 3.14159 with 2 becomes "3.14".
			string fixedFormat = "F"+nDecimals;
			string fixedString = val.ToString(fixedFormat, culture);
			bool rtn = parsedString.ContainsKey(param);
			if(rtn) parsedString[param]=fixedString; else parsedString.Add(param,fixedString);
			fixedFormat = null;
			fixedString = null;
			return rtn;
		}	
		public bool Insert(string param, decimal val, int nDecimals)
		{
			string fixedFormat = "F"+nDecimals;
			string fixedString = val.ToString(fixedFormat, culture);
			bool rtn = parsedString.ContainsKey(param);
			if(rtn) parsedString[param]=fixedString;
			else parsedString.Add(param,fixedString);
			fixedFormat = null;
			fixedString = null;
			return rtn;
		}	
		public bool Insert(string param, ParameterString ps)
		{
			bool rtn = parsedString.ContainsKey(param);
			// Stores the child's serialized text as the value.
			if(rtn) parsedString[param]=ps.fullString; else parsedString.Add(param,ps.fullString);
			return rtn;
		}

		/// <summary>
		/// Hashtable.Remove does not throw for a missing key, so this returns true even when
		/// nothing was removed.
		/// </summary>
		public bool Remove(string param)
		{
			bool rtn = false;
			try
			{
				parsedString.Remove(param);
				rtn = true;
			}
			catch{}
			return rtn;
		}
		public void Clear()
		{
			parsedString.Clear();
		}
		public string fullString
		{
			get
			{
				try
				{
					// Each pair ends with the delimiter, so the result has a trailing one, as in
					// "a=1,b=2,". Sorting the pieces removes the dependence on hashtable order.
					// Any exception yields an empty string.
					System.Collections.Generic.List<string> s = new System.Collections.Generic.List<string>();
					StringBuilder sb = new StringBuilder();
					foreach (DictionaryEntry de in parsedString)
						s.Add(string.Format("{0}{1}{2}{3}",(string)de.Key,sepChar,(string)de.Value,delChar));
					s.Sort();
					foreach (string st in s)
						sb.Append(st);
					return sb.ToString();
				}
				catch
				{return String.Empty;}
			}
			set
			{
				Reparse(value);
			}
		}
		public int CompareTo(object o)
		{
			if (o is ParameterString)
			{
				ParameterString ps = (ParameterString)o;
				//sort is case-sensitive, so don't use ToLower
				return this.fullString.CompareTo(ps.fullString);
			}
			else
				throw new Exception("Object is not ParameterString");
		}
	}
	/// <summary>
	/// Implement this where IMemberInfo is needed as an argument in order to provide LookupMessage
	/// </summary>
	public interface IMemberInfo
	{
		/// <summary>
		/// Called by the CmdSet as an alternate source for property values implemented by this interface.
		/// </summary>
		/// <param name="token">string that may be extracted from within two index brackets.</param>
		/// <returns>only return a string that was exported with [INDEX][/INDEX] tags</returns>
		string SupplyMemberInfo(string token);
	}
}
