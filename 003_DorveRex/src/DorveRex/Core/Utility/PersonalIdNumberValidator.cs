/*
 * Checks the checksum of a personal ID number for the country codes "is" and "pl", after removing
 * dashes. "is" needs 10 digits, with a weighted mod-11 check digit in the ninth position. "pl"
 * needs 11 digits, with a weighted mod-10 check in the last position. Empty input, an empty
 * country code, a "test:" prefix or any other country code counts as valid.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using DorveRex.XForms;

namespace DorveRex.Core.Utility
{
    public class PersonalIdNumberValidator
    {
        public static bool CheckPersonalIDValidity(string countryCode, string personalIDNumber)
        {
            bool res = true;
            if (string.IsNullOrEmpty(personalIDNumber) || string.IsNullOrEmpty(countryCode)
                || personalIDNumber.StartsWith("test:"))
            {
                return res;
            }

            var tempStr = personalIDNumber.Replace("-", string.Empty);
            // The comparison is case-sensitive, so "IS" takes no branch and is reported valid.
            if (countryCode == "is")
            {
                if (Regex.IsMatch(tempStr, @"^\d\d\d\d\d\d\d\d\d\d$"))
                {
                    int[] numbers = tempStr.Select(ch => ch - '0').ToArray();
                    int sum = numbers[0] * 3 + numbers[1] * 2 + numbers[2] * 7 +
                              numbers[3] * 6 + numbers[4] * 5 + numbers[5] * 4 +
                              numbers[6] * 3 + numbers[7] * 2;

                    // Sum 33 gives 11 - 0 = 11, which becomes 0. Sum 34 gives 10, which no single
                    // digit equals, so the number is rejected.
                    int d = 11 - sum % 11;
                    if (d == 11) d = 0;

                    if (!(d == numbers[8]))
                        res = false;
                }
                else
                {
                    res = false;
                }
            }
            else if (countryCode == "pl")
            {
                if (Regex.IsMatch(tempStr, @"^\d\d\d\d\d\d\d\d\d\d\d$"))
                {
                    int[] numbers = tempStr.Select(ch => ch - '0').ToArray();
                    // Weights 9, 7, 3, 1 repeat over the first ten digits; for a sum of 123 the
                    // last digit must be 3.
                    int sum = numbers[0] * 9 + numbers[1] * 7 + numbers[2] * 3 + numbers[3] +
                              numbers[4] * 9 + numbers[5] * 7 + numbers[6] * 3 + numbers[7] +
                              numbers[8] * 9 + numbers[9] * 7;
                    if (!((sum % 10) == numbers[10]))
                        res = false;
                }
                else
                {
                    res = false;
                }
            }
            return res;
        }
    }
}
