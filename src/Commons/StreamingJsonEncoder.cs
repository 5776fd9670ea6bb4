/*
 * Serializes an object graph to JSON text through the type tests in Write: a value takes the first
 * branch that fits, containers recurse into Write for their members, and all text goes through
 * WriteString for escaping. Numbers and keys are formatted with the invariant culture, so the
 * output does not depend on the device's locale. The string-returning Encode lets exceptions
 * through. The TextWriter form reports them as false, possibly after part of the text was already
 * written.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Commons
{
	/// <summary>
	/// Writes dictionaries (any key, as text), lists and arrays, strings, numbers, bools, enums (as numbers)
	/// and null as JSON. Other objects are written as their ToString() text.
	/// </summary>
	public class StreamingJsonEncoder
	{
		public string Encode(object value)
		{
			var sb = new StringBuilder();
			using (var w = new StringWriter(sb, CultureInfo.InvariantCulture))
				Write(value, w);
			return sb.ToString();
		}

		// Writes to the given writer; false when the value could not be written.
		public bool Encode(object value, TextWriter writer)
		{
			try
			{
				Write(value, writer);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static void Write(object v, TextWriter w)
		{
			if (v == null)
			{
				w.Write("null");
			}
			else if (v is string)
			{
				WriteString((string)v, w);
			}
			else if (v is bool)
			{
				w.Write((bool)v ? "true" : "false");
			}
			else if (v is Enum)
			{
				// Enums are tested before the number branches; an enum whose underlying value is 3
				// is written as 3, not as its name.
				w.Write(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
			}
			else if (v is float || v is double || v is decimal)
			{
				double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
				// NaN and infinities have no JSON form and are written as 0. "R" keeps enough
				// digits to read the same value back, and a float is formatted as float, so 0.1f
				// gives 0.1 and not its widened double digits.
				w.Write(double.IsNaN(d) || double.IsInfinity(d) ? "0" : (v is float ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture)));
			}
			else if (v is IConvertible && v.GetType().IsPrimitive)
			{
				// A char is written as a one-letter string.
				if (v is char)
					WriteString(v.ToString(), w);
				else
					w.Write(((IConvertible)v).ToString(CultureInfo.InvariantCulture));
			}
			else if (v is IDictionary)
			{
				// Dictionaries are tested before IEnumerable, which they also implement, so they
				// become objects and not arrays of entries. Each key goes through
				// Convert.ToString, so an int key 5 becomes "5".
				w.Write('{');
				bool first = true;
				foreach (DictionaryEntry e in (IDictionary)v)
				{
					if (!first)
						w.Write(',');
					first = false;
					WriteString(Convert.ToString(e.Key, CultureInfo.InvariantCulture), w);
					w.Write(':');
					Write(e.Value, w);
				}
				w.Write('}');
			}
			else if (v is IEnumerable)
			{
				w.Write('[');
				bool first = true;
				foreach (object o in (IEnumerable)v)
				{
					if (!first)
						w.Write(',');
					first = false;
					Write(o, w);
				}
				w.Write(']');
			}
			else
			{
				// Any other object becomes its ToString text in quotes.
				WriteString(v.ToString(), w);
			}
		}

		private static void WriteString(string s, TextWriter w)
		{
			w.Write('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': w.Write("\\\""); break;
					case '\\': w.Write("\\\\"); break;
					case '\n': w.Write("\\n"); break;
					case '\r': w.Write("\\r"); break;
					case '\t': w.Write("\\t"); break;
					case '\b': w.Write("\\b"); break;
					case '\f': w.Write("\\f"); break;
					default:
						if (c < ' ')
							w.Write("\\u" + ((int)c).ToString("x4"));
						else
							w.Write(c);
						break;
				}
			}
			w.Write('"');
		}
	}
}
