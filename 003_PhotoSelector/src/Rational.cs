/*
 * Stores a fraction reduced by its GCD at construction, for printing EXIF rationals as "n/d", or
 * with another separator, or as a rounded double.
 */
namespace PhotoSelector
{
    using System;

    internal class Rational
    {
        private readonly int n;

        private readonly int d;

        /// <summary>
        /// Zero in either part skips reduction, so 0/5 stays 0/5.
        /// </summary>
        public Rational(int n, int d)
        {
            this.n = n;
            this.d = d;
            simplify(ref this.n, ref this.d);
        }

        public int N
        {
            get { return n; }
        }

        public int D
        {
            get { return d; }
        }

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for a value above int.MaxValue.
        /// </summary>
        public Rational(uint n, uint d)
        {
            this.n = Convert.ToInt32(n);
            this.d = Convert.ToInt32(d);
            simplify(ref this.n, ref this.d);
        }

        public Rational()
        {
            n = 0;
            d = 1;
        }

        /// <summary>
        /// Scales by 10^dec and rounds before reducing: 0.25 becomes 250000/1000000, which reduces
        /// to 1/4.
        /// </summary>
        public Rational(double dbl, int dec = 6)
        {
            d = (int) Math.Pow(10, dec);
            n = (int) Math.Round(dbl * d);
            simplify(ref n, ref d);
        }

        public override string ToString()
        {
            return ToString("/");
        }

        public string ToString(string sp)
        {
            return string.Format("{0}{1}{2}",
                                 n, sp, d);
        }

        /// <summary>
        /// A zero denominator gives 0. Otherwise the quotient is rounded, so 1/3 gives 0.33.
        /// </summary>
        public double ToDouble(int dec = 2)
        {
            if (d == 0)
            {
                return 0.0d;
            }
            return Math.Round(Convert.ToDouble(n)/Convert.ToDouble(d), dec);
        }

        /// <summary>
        /// 12/8 has a GCD of 4 and becomes 3/2.
        /// </summary>
        private static void simplify(ref int a, ref int b)
        {
            if (a == 0 || b == 0)
            {
                return;
            }
            int e = GCD(a, b);
            a = a/e;
            b = b/e;
        }

        /// <summary>
        /// Euclid's algorithm by recursion: GCD(12,8) → GCD(8,4) → GCD(4,0) = 4. With negative
        /// inputs the sign of the result follows C#'s remainder.
        /// </summary>
        public static int GCD(int a, int b)
        {
            if (b == 0)
            {
                return a;
            }
            return GCD(b, a%b);
        }
    }
}
