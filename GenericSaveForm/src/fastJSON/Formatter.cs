/*
 * Reformats compact JSON text into indented multi-line form, copying quoted strings unchanged and
 * dropping whitespace outside them; braces and brackets raise or lower a depth counter that sets
 * the indent, and commas begin new lines at that depth.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace fastJSON
{
	internal static class Formatter
	{
		// Fields
		public static string Indent = "   ";

		// Methods
		public static void AppendIndent (StringBuilder sb, int count)
		{
			for (; count > 0; count--) sb.Append (Indent);
		}

		public static bool IsEscaped (StringBuilder sb, int index)
		{
			bool escaped = false;
			// Counts the run of backslashes just before index: an odd count means escaped, so two
			// backslashes cancel out.
			while (index > 0 && sb [--index] == '\\')
				escaped = !escaped;
			return escaped;
		}

		public static string PrettyPrint (string input)
		{
			StringBuilder output = new StringBuilder (input.Length * 2);
			char? quote = null;
			int depth = 0;

			for (int i = 0; i < input.Length; ++i)
			{
				char ch = input [i];

				// The string is copied up to its closing quote, which then falls to the default
				// case and is appended.
				if (ch == '"')
				{
					bool inString = true;
					while (inString)
					{
						output.Append (ch);
						ch = input [++i];
						// The character after a backslash is appended unchecked, so an escaped
						// quote does not end the string.
						if (ch == '\\')
						{
							output.Append (ch);
							ch = input [++i];
						}
						else if (ch == '"')
							inString = false;
					}
				}

				switch (ch)
				{
					case '{':
					case '[':
						output.Append (ch);
						if (!quote.HasValue)
						{
							output.AppendLine ();
							AppendIndent (output, ++depth);
						}
						break;
					case '}':
					case ']':
						if (quote.HasValue)
							output.Append (ch);
						else
						{
							output.AppendLine ();
							AppendIndent (output, --depth);
							output.Append (ch);
						}
						break;
					case ',':
						output.Append (ch);
						if (!quote.HasValue)
						{
							output.AppendLine ();
							AppendIndent (output, depth);
						}
						break;
					case ':':
						if (quote.HasValue) output.Append (ch);
						else output.Append (" : ");
						break;
					default:
						if (quote.HasValue || !char.IsWhiteSpace (ch))
							output.Append (ch);
						break;
				}
			}
			return output.ToString ();
		}
	}
}
