using System;

namespace Velnoza.Base
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Cuts the time down to a whole number of ticks; TicksPerSecond drops the fraction of a
        /// second.
        /// </summary>
        public static DateTime Trim(this DateTime value, long ticks)
        {
            return new DateTime(value.Ticks - value.Ticks % ticks, value.Kind);
        }
    }
}
