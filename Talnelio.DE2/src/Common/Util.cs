using System;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.GUI;
using Talnelio.DE2.Common;


namespace Talnelio.DE2.Common
{
	public static class Util
	{
        public const string StringMultyValueSeparator = "{cf538766-e845-4b9c-9214-00a8d2824b99}";

        /// <summary>
        /// Compares dot-separated numeric versions part by part, and a missing part counts as 0, so
        /// "1.2" equals "1.2.0" and "1.10" is greater than "1.9". Any part that is not an integer
        /// makes int.Parse throw.
        /// </summary>
        public static int CompareVersions(string firstItemVersion, string secondItemVersion)
        {   
            // null versions are ordered before any other version
            if (firstItemVersion == null && secondItemVersion != null) return -1;
            if (firstItemVersion != null && secondItemVersion == null) return 1;
            // Both versions are null at this point, so they are equal.
            if (firstItemVersion == null) return 0;

            string[] arrFirst = firstItemVersion.Split(StringSplits.Period);
            string[] arrSecond = secondItemVersion.Split(StringSplits.Period);


            int maxLen = (arrFirst.Length > arrSecond.Length) ? arrFirst.Length : arrSecond.Length;

            for (int i = 0; i < maxLen; i++)
            {
                int firstVal;
                int secondVal;

                if (i < arrFirst.Length)
                    firstVal = int.Parse(arrFirst[i]) ;
                else
                    firstVal = 0;

                if (i < arrSecond.Length)
                    secondVal = int.Parse(arrSecond[i]);
                else
                    secondVal = 0;

                if (firstVal > secondVal)
                    return 1;
                else if (firstVal < secondVal)
                    return -1; ;
            }
            return 0;
        }

        /// <summary>
        /// This static method checks the value in the ranges and return the original
        /// value if its in range, its cut off if its over the range and its cut of if 
        /// its under the range.
        /// </summary>
        /// <param name="numericUpDown">The numericUpDown to check value but the ranges.</param>
        /// <param name="value">The value to check.</param>
        /// <returns>EnsureInRange sends back value when equal and min or mav if out of bounds.</returns>
        public static decimal EnsureInRange(NumericUpDown numericUpDown, decimal value)
        {
            if (numericUpDown == null)
                return value;

            // Clamps value into the control's range; for example, with Min 1 and Max 10, a value
            // of 15 becomes 10 and -3 becomes 1.
            return Math.Max(Math.Min(value, numericUpDown.Maximum), numericUpDown.Minimum);
        }

        /// <summary>
		/// For SPS Migration, API based
		/// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
		public static bool IsMigrationAPICommand(Command cmd)
		{
			// Throws when cmd is not a CommitCommand, because the 'as' cast then returns null.
			string infoItemName = (cmd as CommitCommand).CommitInfoItem.GetType().Name; // e.g mostly SPS2007Folder, SPS2007File, but could also be SPS2003Folder, SPS2003File, SPS2003Web in various cases.
            // True only for migration package commands whose item type name is exactly
            // SPS2003Folder or SPS2003File.
            return ((cmd is ISPOMigrationPackageCommand || cmd is ISPOMigrationPackageSecurityCommand) && (infoItemName == "SPS2003Folder" || infoItemName == "SPS2003File"));
		}
    }
}
