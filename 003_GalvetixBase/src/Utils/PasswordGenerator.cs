/*
 * Builds a random string of letters and digits from a cryptographic generator. Each position first
 * picks a letter or a digit with equal odds, and then a letter's case with equal odds. As a result
 * any one digit has a chance of 1/20 and any one letter 1/104. A zero or negative length gives an
 * empty string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Galvetix.Base.Utils
{
    /// <summary>
    /// Password Generator
    /// </summary>
    public static class PasswordGenerator
    {
        private static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();

        public static string Generate(int length)
        {
            var stringBuilder = new StringBuilder();

            for (var i = 0; i < length; i++)
            {
                // The upper bound is exclusive, so this gives 0 or 1, matching the two cases
                // below.
                var type = NextRandom(0, 2);

                switch (type)
                {
                    case 0:
                        {
                            var randomValue = NextRandom(0, 26);
                            var index = NextRandom(0, 2);
                            if (index == 0)
                                //65-90 Upper case letters
                                randomValue += 65;
                            else
                                //97-122 lower case letter
                                randomValue += 97;

                            var chr = Convert.ToChar(randomValue);
                            stringBuilder.Append(chr);
                            break;
                        }
                    case 1:
                        {
                            int randValue = NextRandom(0, 10);
                            // Appending the int adds its single decimal digit.
                            stringBuilder.Append(randValue);
                            break;
                        }
                }

            }
            return stringBuilder.ToString();
        }

        private static int NextRandom(int minValue, int maxValue)
        {
            // This is rejection sampling, which keeps every value in the range equally likely. For
            // range 10, uint.MaxValue % 10 is 5, so limit is 4294967290. The six highest values
            // are redrawn, and the rest split evenly into ten groups. maxValue must exceed
            // minValue, since a range of zero would divide by zero.
            var range = (uint)(maxValue - minValue);
            var limit = uint.MaxValue - uint.MaxValue % range;
            var buffer = new byte[4];
            uint value;
            do
            {
                Random.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);

            return minValue + (int)(value % range);
        }
    }
}
