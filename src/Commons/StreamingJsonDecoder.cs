/*
 * Parses a JSON text in one pass, with a cursor p over the string s. ReadValue looks at the first
 * non-space character and hands off to the object, array, string, literal or number reader. Each
 * reader moves p past what it read and calls ReadValue again for nested values. s and p are shared
 * fields reset by each Decode call, so one instance parses one text at a time. Running off the end
 * or meeting an unexpected character throws, and Decode turns FormatException and
 * IndexOutOfRangeException into null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Commons
{
	/// <summary>
	/// Reads JSON into Dictionary&lt;string, object&gt; (objects), ArrayList (arrays), double (every number),
	/// string, bool and null. Malformed input gives null.
	/// </summary>
	public class StreamingJsonDecoder : JsonDecoder
	{
		private string s;
		private int p;

		public override object Decode(string json)
		{
			if (json == null)
				return null;
			s = json;
			p = 0;
			try
			{
				object v = ReadValue();
				SkipWs();
				// Trailing text after the first value makes the whole input invalid: "[1] x" reads
				// the array, stops at 'x' and gives null.
				return p == s.Length ? v : null;
			}
			catch (FormatException)
			{
				return null;
			}
			catch (IndexOutOfRangeException)
			{
				return null;
			}
		}

		private void SkipWs()
		{
			while (p < s.Length && char.IsWhiteSpace(s[p]))
				p++;
		}

		private void Expect(char c)
		{
			SkipWs();
			// At the end of the text s[p] throws IndexOutOfRangeException, which Decode reports as
			// null just like a wrong character.
			if (s[p] != c)
				throw new FormatException("'" + c + "' expected at " + p);
			p++;
		}

		private object ReadValue()
		{
			SkipWs();
			char c = s[p];
			switch (c)
			{
				case '{': return ReadObject();
				case '[': return ReadArray();
				case '"': return ReadString();
				case 't': Word("true"); return true;
				case 'f': Word("false"); return false;
				case 'n': Word("null"); return null;
			}
			if (c == '-' || (c >= '0' && c <= '9'))
				return ReadNumber();
			throw new FormatException("Unexpected '" + c + "' at " + p);
		}

		private void Word(string w)
		{
			// Only the first letter chose this branch, so the rest of the word is checked here;
			// "nul" or "nan" throws.
			if (string.CompareOrdinal(s, p, w, 0, w.Length) != 0)
				throw new FormatException(w + " expected at " + p);
			p += w.Length;
		}

		private Dictionary<string, object> ReadObject()
		{
			var d = new Dictionary<string, object>();
			// Steps over the '{' that ReadValue already saw.
			p++;
			SkipWs();
			if (s[p] == '}') { p++; return d; }
			while (true)
			{
				SkipWs();
				if (s[p] != '"')
					throw new FormatException("Key expected at " + p);
				string key = ReadString();
				Expect(':');
				// A repeated key overwrites the earlier value, so the last one wins.
				d[key] = ReadValue();
				SkipWs();
				// After a comma the loop requires another key, so a trailing comma as in {"a":1,}
				// throws.
				if (s[p] == ',') { p++; continue; }
				Expect('}');
				return d;
			}
		}

		private ArrayList ReadArray()
		{
			var a = new ArrayList();
			p++;
			SkipWs();
			if (s[p] == ']') { p++; return a; }
			while (true)
			{
				a.Add(ReadValue());
				SkipWs();
				if (s[p] == ',') { p++; continue; }
				Expect(']');
				return a;
			}
		}

		private string ReadString()
		{
			var sb = new StringBuilder();
			p++;
			while (true)
			{
				// The cursor passes each character as it is read; an unterminated string runs off
				// the end and throws.
				char c = s[p++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				c = s[p++];
				switch (c)
				{
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
						p += 4;
						break;
					// Any other escaped character, such as a quote, backslash or slash, is
					// appended as itself.
					default: sb.Append(c); break;
				}
			}
		}

		private double ReadNumber()
		{
			int start = p;
			// Takes the longest run of number characters and lets double.Parse judge it, so
			// "1.5e3" gives 1500 and "1-2" throws; integers also come back as double.
			while (p < s.Length && "+-0123456789.eE".IndexOf(s[p]) >= 0)
				p++;
			return double.Parse(s.Substring(start, p - start), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
