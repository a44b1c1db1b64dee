/*
 * Formats signed and unsigned ratios as reduced text, such as "3/2", a whole number or "0", and
 * treats a zero denominator as 1.
 */
using System;

namespace Talnelio.Common.MetadataProvider
{
	public class Fraction
	{
		private readonly int _numer;
		private readonly int _denom;
		public Fraction(int numer, int denom)
		{
			_numer = numer;
			_denom = denom;
		}
		public override string ToString()
		{
			int nominator = _numer, denominator = _denom == 0 ? 1 : _denom;

			// Moves the sign onto the numerator so that Reduce always gets a positive denominator;
			// for example 6/-4 becomes -6/4, which then reduces to -3/2.
			if (denominator < 0)
			{
				nominator = nominator * -1;
				denominator = denominator * -1;
			}

			Reduce(ref nominator, ref denominator);

			return nominator == 0
					? "0"
					: denominator == 1
						? nominator.ToString()
						: nominator + "/" + denominator;
		}

		private static void Reduce(ref int numer, ref int denom)
		{
			// A zero numerator is skipped because the subtraction loop in GCD would never end when
			// one argument is zero.
			if (numer != 0)
			{
				int gcd = GCD(Math.Abs(numer), denom);
				numer = numer / gcd;
				denom = denom / gcd;
			}
		}

		private static int GCD(int num1, int num2)
		{
			// Euclid's method by repeated subtraction: 6 and 4 become 2 and 4, then 2 and 2, which
			// gives 2.
			while (num1 != num2)
			{
				if (num1 > num2)
				{
					num1 = num1 - num2;
				}
				else
				{
					num2 = num2 - num1;
				}
			}
			return num1;
		}
	}

	public class UFraction
	{
		private readonly uint _numer;
		private readonly uint _denom;

		public UFraction(uint numer, uint denom)
		{
			_numer = numer;
			_denom = denom;
		}

		public override string ToString()
		{
			// Works like Fraction but has no sign to move; a zero denominator prints the numerator
			// alone, so 5/0 gives "5".
			uint nominator = _numer, denominator = _denom == 0 ? 1 : _denom;

			Reduce(ref nominator, ref denominator);

			return nominator == 0
					? "0"
					: denominator == 1
						? nominator.ToString()
						: nominator + "/" + denominator;
		}

		private static void Reduce(ref uint numer, ref uint denom)
		{
			if (numer != 0)
			{
				uint gcd = GCD(numer, denom);
				numer = numer / gcd;
				denom = denom / gcd;
			}
		}

		private static uint GCD(uint num1, uint num2)
		{
			while (num1 != num2)
			{
				if (num1 > num2)
				{
					num1 = num1 - num2;
				}
				else
				{
					num2 = num2 - num1;
				}
			}
			return num1;
		}
	}
}
