/*
 * Parses text into a list of string items. At most one outer pair of (), [] or {} is removed
 * before the rest is split on commas. Literal substrings are pulled out before the split and put
 * back into each piece before it is parsed, and any single failure rejects the whole input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an array of fixed-length strings.
	/// </summary>
	public sealed class StringArrayArgument : ArrayArgument<StringArrayArgumentItem>
	{
		#region ' Construction '

		internal StringArrayArgument(string name, int elementCountArgumentIndex)
			: base(name, elementCountArgumentIndex, 0xFF)
		{
		}

		#endregion

		#region ' Overridden Member Implementation '
		
		public override bool TryParse(string value)
		{
			if (String.IsNullOrEmpty(value))
				return false;
			
			string text = value.Trim();
			// Only one outer pair is removed, so "(a, b)" becomes "a, b".
			if (text.StartsWith("(", StringComparison.Ordinal) && text.EndsWith(")", StringComparison.Ordinal))
			{
				text = text.Substring(1, text.Length - 2).Trim();
			}
			else if (text.StartsWith("[", StringComparison.Ordinal) && text.EndsWith("]", StringComparison.Ordinal))
			{
				text = text.Substring(1, text.Length - 2).Trim();
			}
			else if (text.StartsWith("{", StringComparison.Ordinal) && text.EndsWith("}", StringComparison.Ordinal))
			{
				text = text.Substring(1, text.Length - 2).Trim();
			}
			// An input that is empty once brackets are removed, such as "()", returns false, so
			// parsing text never yields an empty array.
			if (String.IsNullOrEmpty(text))
				return false;

			// split on commas, taking into account literal text
			List<string> strings = null;
			text = StringHelper.ExtractLiteralSubstrings(text, out strings);

			string[] items = text.Split(new char[] { ',' });
			List<StringArrayArgumentItem> parsedItems = new List<StringArrayArgumentItem>(items.Length);
			foreach (string itemText in items)
			{
				StringArrayArgumentItem parsedItem = new StringArrayArgumentItem();
				// The first item that fails to parse returns false before TrySetValue, leaving the
				// current value unchanged.
				if (!parsedItem.TryParse(StringHelper.ReinsertLiteralSubstrings(itemText, strings)))
				{
					return false;
				}

				parsedItems.Add(parsedItem);
			}

			// The parsed list is still subject to the base TrySetValue, which can reject it.
			return TrySetValue(parsedItems);
		}
		#endregion
	}
}
