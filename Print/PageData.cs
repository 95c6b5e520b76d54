/*
 * Stores values for placeholder variables: scalars keyed by name, and lists keyed by name and line
 * number with a printed flag per line. Set adds a leading '$' to names, but the lookups use the
 * name as given, so callers must pass "$name". The printed flags tell page generation which list
 * lines remain; AllPrinted is true once every line of every list is flagged. Values can be loaded
 * from data elements in XML and written back with ToXML.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.XPath;
using GlobalBasics;

namespace Print
{
    public class PageData
    {
        /// <summary>
        /// Scalar variables, keyed by '$'-prefixed name.
        /// </summary>
        Dictionary<string, Data> data = new Dictionary<string, Data>();
        /// <summary>
        /// List variables, keyed the same way; a name may exist in both dictionaries.
        /// </summary>
        Dictionary<string, DataList> dataList = new Dictionary<string, DataList>();
        /// <summary>
        /// One scalar value; its XML carries the value's type so the XML constructor can parse it
        /// back.
        /// </summary>
        private class Data
        {
            public string Variable { get; set; }
            public object Value { get; set; }
            public Data(string Variable, object Value)
            {
                this.Variable = Variable;
                this.Value = Value;
            }

            public void Set(object Value)
            {
                this.Value = Value;
            }

            public string ToXML()
            {
                string xml = "<data>" + Environment.NewLine;
                xml += "    <variable>" + Variable + "</variable>" + Environment.NewLine;
                xml += "    <value type='" + XMLHelper.GetType(Value) + "'>" + XMLHelper.ToString(Value) + "</value>" + Environment.NewLine;
                xml += "</data>" + Environment.NewLine;
                return xml;
            }
        }
        /// <summary>
        /// Value and Printed always share the same line keys, because every add or replace touches
        /// both.
        /// </summary>
        private class DataList
        {
            public string Variable { get; set; }
            public Dictionary<int, object> Value { get; set; }
            public Dictionary<int,bool> Printed { get; set; }
                        
            public DataList(string Variable, int Line, object Value)
            {
                this.Value = new Dictionary<int, object>();
                this.Printed = new Dictionary<int, bool>();
                this.Variable = Variable;
                this.Value.Add(Line, Value);
                this.Printed.Add(Line, false);
            }

            public object Get(int Line)
            {
                if (Value.ContainsKey(Line))
                    return Value[Line];
                else
                    return null;
            }

            /// <summary>
            /// Replacing a line clears its printed flag, so a changed value is printed again.
            /// </summary>
            public void Set(int Line, object Value)
            {
                if (this.Value.ContainsKey(Line))
                {
                    this.Value[Line] = Value;
                    Printed[Line] = false;
                }
                else
                {
                    this.Value.Add(Line, Value);
                    Printed.Add(Line, false);
                }
            }

            public int Count
            {
                get { return Value.Count; }
            }

            /// <summary>
            /// Unknown line numbers are ignored.
            /// </summary>
            public void IsPrinted(int Line)
            {
                if (Printed.ContainsKey(Line))
                    Printed[Line] = true;
            }

            /// <summary>
            /// An empty list counts as all printed.
            /// </summary>
            public bool AllPrinted
            {
                get
                {
                    foreach (var list in Printed)
                    {
                        if (!list.Value)
                            return false;
                    }
                    return true;
                }
            }

            /// <summary>
            /// Writes one data element per line, repeating the variable name and adding a line
            /// element.
            /// </summary>
            public string ToXML()
            {
                string xml = "";
                foreach (var list in Value)
                {
                    xml += "<data>" + Environment.NewLine;
                    xml += "    <variable>" + Variable + "</variable>" + Environment.NewLine;
                    xml += "    <line>" + list.Key.ToString() + "</line>" + Environment.NewLine;
                    xml += "    <value type='" + XMLHelper.GetType(list.Value) + "'>" + XMLHelper.ToString(list.Value) + "</value>" + Environment.NewLine;
                    xml += "</data>" + Environment.NewLine;

                }

                return xml;
            }            
        }
       
        public PageData()
        {
        }
                
        /// <summary>
        /// The value's type attribute picks the parser; an unknown type leaves the value null, just
        /// like "null". A missing bool falls back to false. A data element with a line child
        /// becomes a list entry, with a line number that defaults to 0.
        /// </summary>
        public PageData(XPathNavigator xPath)
        {
            XPathNodeIterator it = xPath.Select("data");

            while (it.MoveNext())
            {
                object value = null;

                // Each data element needs a value child; without one, GetAttribute is called on
                // null and throws.
                switch (it.Current.SelectSingleNode("value").GetAttribute("type", "")) {
                    case "int":
                        value = XMLHelper.getAsInt(it.Current, "value", null);
                        break;
                    case "string":
                        value = XMLHelper.getAsString(it.Current, "value", null);
                        break;
                    case "decimal":
                        value = XMLHelper.getAsDecimal(it.Current, "value", null);
                        break;
                    case "datetime":
                        value = XMLHelper.getAsDateTime(it.Current, "value", null);
                        break;
                    case "bool":
                    case "boolean":
                        value = XMLHelper.getAsBoolean(it.Current, "value", false).Value;
                        break;
                    case "null":
                        value = null;
                        break;
                }

                if (it.Current.SelectSingleNode("line") == null)
                {
                    Set(XMLHelper.getAsString(it.Current, "variable", ""), value);
                }
                else
                {
                    Set(XMLHelper.getAsString(it.Current, "variable", ""), XMLHelper.getAsInt(it.Current, "line", 0).Value, value);
                }
            }
        }

        public void Set(string Variable, object Value)
        {
            // The name must be non-empty: "total" becomes "$total", while "$total" is kept.
            Variable = (Variable[0] != '$') ? "$" + Variable : Variable;

            if (data.ContainsKey(Variable))
                data[Variable].Set(Value);
            else
                data.Add(Variable, new Data(Variable, Value));
        }

        public void Set(string Variable, int Line, object Value)
        {
            Variable = (Variable[0] != '$') ? "$" + Variable : Variable;
            
            if (dataList.ContainsKey(Variable))
                dataList[Variable].Set(Line, Value);
            else
                dataList.Add(Variable, new DataList(Variable, Line, Value));
        }

        public string GetAsString(string Variable, string Format)
        {
            // A missing variable becomes "" and converts to "".
            object value = data.ContainsKey(Variable) ? data[Variable].Value : "";
            return convertToString(value, Format);
        }

        public object Get(string Variable)
        {
            // No '$' is added here, so the key must already include it.
            object value = data.ContainsKey(Variable) ? data[Variable].Value : null;
            return value;
        }

        public string GetAsString(string Variable, int Line, string Format)
        {
            // A missing variable, a missing line and a null value all give "".
            if (dataList.ContainsKey(Variable))
            {                
                if (dataList[Variable].Get(Line) != null)
                {
                    object value = dataList[Variable].Get(Line);
                    return convertToString(value, Format);
                }
                else
                    return "";
            }
            else
                return "";
        }

        /// <summary>
        /// Floating types go through decimal before Format is applied, so 1.5f with "0.00" gives
        /// "1.50". Int and long go through Int64, and DateTime uses its own format. All other types
        /// ignore Format.
        /// </summary>
        private string convertToString(object v, string Format)
        {
            if (v == null)
                return "";

            if (v.GetType() == typeof(decimal) || ((v.GetType() == typeof(float))) || (v.GetType() == typeof(double)))
                return Convert.ToDecimal(v).ToString(Format);
            else
                if (v.GetType() == typeof(int) || (v.GetType() == typeof(long)))
                    return Convert.ToInt64(v).ToString(Format);
                else
                    if (v.GetType() == typeof(DateTime))
                        return Convert.ToDateTime(v).ToString(Format);
                else
                        return Convert.ToString(v);
        }

        public void IsPrinted(string Variable, int? Line = null)
        {
            // Does nothing for scalars or when no line is given.
            if (dataList.ContainsKey(Variable) && Line.HasValue)
            {
                dataList[Variable].IsPrinted(Line.Value);
            }
        }
        
        /// <summary>
        /// Zeilen einer Listenvariable, die noch nicht gedruckt sind, in ihrer Reihenfolge
        /// </summary>
        public List<int> NotPrintedLines(string Variable)
        {
            if (!dataList.ContainsKey(Variable)) return new List<int>();
            // Example: flags {3:false, 1:true, 2:false} give [2, 3].
            return dataList[Variable].Printed.Where(p => !p.Value).Select(p => p.Key).OrderBy(l => l).ToList();
        }

        /// <summary>
        /// True when there are no list variables.
        /// </summary>
        public bool AllPrinted
        {
            get
            {
                foreach (var list in dataList)
	            {
                    if(!list.Value.AllPrinted)
                        return false;
	            }
                return true;
            }
        }

        /// <summary>
        /// The scalar check comes first, so a name in both dictionaries counts 1, even when its
        /// value is null.
        /// </summary>
        public int Count(string Variable)
        {
            if (data.ContainsKey(Variable))
                return 1;
            else
                if (dataList.ContainsKey(Variable))
                    return dataList[Variable].Count;
                else
                    return 0;
        }

        public int CountData
        {
            // Counts distinct names, not list lines; PInvoice re-parses through ToXML whenever
            // this is above zero.
            get { return data.Count + dataList.Count; }
        }

        public bool IsList(string Variable)
        {
            if (dataList.ContainsKey(Variable))
                return true;
            else
                return false;
        }

        public bool Exists(string Variable)
        {
            if (data.ContainsKey(Variable) || dataList.ContainsKey(Variable))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Scalars are written first, then each list's lines, inside one pagedata element.
        /// </summary>
        public string ToXML()
        {
            string xml = "<pagedata>" + Environment.NewLine;

            foreach (var element in data)
            {
                xml += element.Value.ToXML();
            }

            foreach (var element in dataList)
            {
                xml += element.Value.ToXML();
            }

            xml += "</pagedata>" + Environment.NewLine;
            return xml;
        }
    }   
}
