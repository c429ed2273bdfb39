/*
 * Produces random letter or alphanumeric strings, integers, decimals and lowercase GUID strings.
 * Overloads without a seed draw from one static generator shared by the whole process. Overloads
 * that take a seed build a fresh generator on each call, so the same seed and length always give
 * the same output.
 */
using System;
using System.Globalization;

namespace Galvetix.Base.Utils
{
    public static class RandomValueGenerator
    {
        private const string Chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string CharsDigs = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        /// <summary>
        /// The tick count is cast to int, which keeps only its low 32 bits as the seed.
        /// </summary>
        private static readonly Random Random = new Random((int)DateTimeExtension.Now.Ticks);

        public static string RandomStringWithDigits(int length = 10)
        {
            var stringChars = new char[length];

            for (var i = 0; i < length; i++)
                stringChars[i] = CharsDigs[Random.Next(CharsDigs.Length)];

            return new string(stringChars);
        }

        /// <summary>
        /// A new generator per call makes the output repeatable: seed 7 with length 10 returns the
        /// same string every time.
        /// </summary>
        public static string RandomStringWithDigits(int seed, int length = 10)
        {
            var stringChars = new char[length];
            Random random = new Random(seed);

            for (int i = 0; i < length; i++)
                stringChars[i] = CharsDigs[random.Next(CharsDigs.Length)];

            return new string(stringChars);
        }

        public static string RandomString(int length = 10)
        {
            var stringChars = new char[length];

            for (var i = 0; i < length; i++)
                stringChars[i] = Chars[Random.Next(Chars.Length)];

            return new string(stringChars);
        }

        public static string RandomString(int seed, int length = 10)
        {
            var stringChars = new char[length];
            Random random = new Random(seed);

            for (int i = 0; i < length; i++)
                stringChars[i] = Chars[random.Next(Chars.Length)];

            return new string(stringChars);
        }

        public static int RandomInt()
        {
            return Random.Next();
        }

        public static int RandomInt(int seed)
        {
            Random r = new Random(seed);
            return r.Next();
        }

		/// <summary>
		/// The upper bound is exclusive, so the defaults give 0 to 99, and min equal to max returns
		/// min. A call with one int argument binds to RandomInt(int seed), and a call with two
		/// binds here.
		/// </summary>
		public static int RandomInt(int min = 0, int max = 100)
        {
            if (min > max) throw new ArgumentException("u mad?!..");

            return Random.Next(min, max);
        }

        public static int RandomInt(int seed, int min = 0, int max = 100)
        {
            if (min > max) throw new ArgumentException("u mad?!..");

            Random r = new Random(seed);
            return r.Next(min, max);
        }

        /// <summary>
        /// The three non-negative ints form the 96-bit mantissa, so the result is always positive.
        /// The scale is chosen from 0 to 28, the range the decimal constructor accepts.
        /// </summary>
        public static decimal RandomDec(byte? scale = null, decimal? max = null)
        {
            var s = scale ?? (byte)Random.Next(29);
            var d = new decimal(Random.Next(), Random.Next(), Random.Next(), false, s);

            // The remainder keeps the result below max+1; with max 10, 12.5 becomes 1.5.
            return max != null ? d % (max.Value + 1) : d;
        }

        public static string GetGuidD()
        {
            return Guid.NewGuid().ToString("D").ToLower(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// "N" gives 32 hex digits without hyphens, while "D" above gives the 36-character
        /// hyphenated form.
        /// </summary>
        public static string GetGuidN()
        {
            return Guid.NewGuid().ToString("N").ToLower(CultureInfo.InvariantCulture);
        }
    }
}
