/*
 * Stateless helpers: date truncation, validation of e-mail, password and name input, hex-to-byte
 * decoding, and an English plural correction for generated words. The validators build their
 * regular expressions on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RenraRa.AllaBex.Common.Util
{
	public static class CommonUtil
	{
		/// <summary>
		/// Removes DateTime Component
		/// </summary>
		public static DateTime RemoveTime(DateTime? dt)
		{
			//Removes Time
			return dt == null ? DateTime.Today : new DateTime(((DateTime)dt).Year, ((DateTime)dt).Month, ((DateTime)dt).Day, 0, 0, 0);
		}

		/// <summary>
		/// Validate email 
		/// </summary>
		public static bool IsValidEmail(string email)
		{
			try
			{
				System.Net.Mail.MailAddress emailAdd = new System.Net.Mail.MailAddress(email);
				return emailAdd.Address == email;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Validate Password
		/// </summary>
		public static bool IsValidPassword(string password, int minLength = 8, int maxLength = 64)
		{
			//Restricted Special Char & & space
			var space = new Regex("[#$%^&\\[\\]\\{\\}\\|\\\\'/`\" ]");
			// Any restricted character or a space rejects the password before the class checks
			// run. A null password throws from IsMatch.
			if (space.IsMatch(password))
			{
				return false;
			}

			var lower_case = new Regex("[a-z]");
			var upper_case = new Regex("[A-Z]");
			var numeric = new Regex(@"\d");
			var special = new Regex(@"[\-._~:/@!\(\)*+,;=£]");
			var chk = new List<bool>() {
				lower_case.IsMatch(password),
				upper_case.IsMatch(password),
				numeric.IsMatch(password),
				special.IsMatch(password)
			};

			// At least three of the four character classes must be present, and the length must be
			// within bounds. "Abcdefg1" has lower, upper and digit, 3 > 2, with length 8, so it
			// passes.
			return chk.Count(x => x.Equals(true)) > 2 && password.Length >= minLength && password.Length <= maxLength;
		}

		/// <summary>
		/// Validate User Name 
		/// </summary>
		public static bool IsValidName(string name)
		{
			var numeric = new Regex(@"\d");
			var special = new Regex(@"[@#$%^&*_!+=\[\]\{\}\|\\:?/~""\(\);¬]");
			var chk = new List<bool>() {
				numeric.IsMatch(name),
				special.IsMatch(name)
			};
			// Valid only if there is no digit and no listed special character, so an empty string
			// is valid.
			return !chk.Any(x => x);
		}

		/// <summary>
		/// String To Byte Array
		/// </summary>
		/// <exception cref="System.ArgumentException"></exception>
		private static byte[] StringToByteArray(string hex)
		{
			//helper function for byte[] translation
			if (hex.Length % 2 == 1)
			{
				throw new System.ArgumentException("The binary key cannot have an odd number of digits");
			}

			// Two hex digits make one byte, so "1F" gives one byte. '1' (49) maps to 1 and 'F'
			// (70) maps to 15, and (1 << 4) + 15 = 31.
			byte[] arr = new byte[hex.Length >> 1];

			for (int i = 0; i < hex.Length >> 1; ++i)
			{
				arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
			}

			return arr;
		}
		/// <summary>
		/// Get Hex Value
		/// </summary>
		private static int GetHexVal(char hex)
		{
			//helper function for byte[] translation
			int val = hex;
			// Maps '0'–'9' by subtracting 48 and 'A'–'F' by subtracting 55, so 'A' (65) gives 10.
			return val - (val < 58 ? 48 : 55);
		}

		/// <summary>
		/// Correct the Plural
		/// </summary>
		public static string CorrectPlural(string source)
		{
			// Each rule is anchored at the end and applied in order, so later rules see earlier
			// results. "Companys" becomes "Companies", "Mans" becomes "Men", and "Formulas"
			// becomes "Formulae".
			source = Regex.Replace(source, "Childs$", "Children");
			source = Regex.Replace(source, "childs$", "children");
			source = Regex.Replace(source, "Foots$", "Feet");
			source = Regex.Replace(source, "foots$", "feet");
			source = Regex.Replace(source, "quipments$", "quipment");
			source = Regex.Replace(source, "Mans$", "Men");
			source = Regex.Replace(source, "mans$", "men");
			source = Regex.Replace(source, "nformations$", "nformation");
			source = Regex.Replace(source, "([^aeiouAEIOU])ys$", "$1ies");
			source = Regex.Replace(source, "iss$", "es");
			source = Regex.Replace(source, "exs$", "ices");
			source = Regex.Replace(source, "ixs$", "ices");
			source = Regex.Replace(source, "eaus$", "eaux");
			source = Regex.Replace(source, "uss$", "i");
			source = Regex.Replace(source, "ums$", "a");
			source = Regex.Replace(source, "chs$", "ches");
			source = Regex.Replace(source, "as$", "ae");
			source = Regex.Replace(source, "fs$", "ves");
			source = Regex.Replace(source, "iess$", "ies");
			source = Regex.Replace(source, "wares$", "ware");

			return source;
		}
	}
}
