/*
 * Validates a password. It must not be blank, must be at least 8 characters long, and must meet at
 * least three of four character classes. A null result means valid.
 */
using System.Text.RegularExpressions;

using JaltaLin.Contracts;

namespace JaltaLin.API.Business
{
	public class PasswordValidationRules : IPasswordValidationRules
	{
		public int RequiredPasswordLength => 8;

		public ResponseErrorUserData? ValidatePassword(string password)
		{
			ResponseErrorUserData? result = null;
			if (string.IsNullOrWhiteSpace(password) || password.Length < RequiredPasswordLength)
			{
				return ResponseErrorUserData.PasswordIsNotValid;
			}

			int failures = 0;

			if (!Regex.IsMatch(password, @"[\p{Lu}\p{Lt}\p{Lm}\p{Lo}]"))
			{
				failures++;
			}
			if (!Regex.IsMatch(password, @"[\p{Ll}\p{Lt}\p{Lm}\p{Lo}]"))
			{
				failures++;
			}
			if (!Regex.IsMatch(password, @"[0-9]"))
			{
				failures++;
			}
			if (!Regex.IsMatch(password, @"[!@#$%^&*()_+=\[{\]};:<>|./?,-]"))
			{
				failures++;
			}

			// Example: "abcdefg1" lacks an uppercase-class letter and a listed symbol, which is
			// two failures, so it is rejected. "Abcdefg1" misses only the symbol and passes.
			if (failures > 1)
			{
				result = ResponseErrorUserData.PasswordIsNotValid;
			}
			return result;
		}
	}
}
