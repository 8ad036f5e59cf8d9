/*
 * Builds a birthday note: with a birth year and showAge true it puts the name and computed age
 * into the dynamic template, otherwise only the name into the static one.
 */
using System;

namespace DorveRex.Core.Business
{
    public static class BirthdayContentGenerator
    {
        public static string Generate(string name, int? year, int? month, int? day, bool? showAge)
        {
            if ((year != null) && (showAge != null) && (bool)showAge)
            {
                DateTime birthDate = new DateTime((int)year, (int)month, (int)day);
                return GenerateNoteWithYear(name, birthDate);
            }

            return GenerateNoteWithoutYear(name);
        }

        private static string GenerateNoteWithYear(string name, DateTime birthDate)
        {
            return string.Format(AppResources.BirthdayMessageDynamic, name, CalculateAge(birthDate));
        }

        private static string GenerateNoteWithoutYear(string name)
        {
            return string.Format(AppResources.BirthdayMessageStatic, name);
        }

        private static int CalculateAge(DateTime birthDate)
        {
            DateTime today = DateTime.Today;
            int age = today.Year - birthDate.Year;

            // Subtracting years alone overcounts before this year's birthday: born 15 Jun 2000
            // with today 1 Mar 2024 gives 24, and 15 Jun 2000 is after 1 Mar 2000, so the age
            // becomes 23.
            if (birthDate > today.AddYears(-age))
            {
                age--;
            }

            return age;
        }
    }
}
