using System;

namespace lib.Util
{
    public class RandomHelper
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// A number from min up to, but not including, max.
        /// </summary>
        public static int GetRandomNumber(int min, int max)
        {
            lock (random)
            {
                return random.Next(min, max);
            }
        }
    }
}
