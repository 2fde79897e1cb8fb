using System;
using System.Globalization;
using Velnoza.QuickLoop.Opc;

namespace Velnoza.QuickLoop
{
    /// <summary>
    /// One tag of the tag list and its sampling schedule. Trend types 0 and 2 sample on the grid
    /// of sample periods from midnight (plus the offset for type 2), types 1 and 3 from the start
    /// time (plus the offset for type 3).
    /// </summary>
    public class TrendObject
    {
        /// <summary>
        /// samplePeriodTime is dd.hh:mm:ss as the configuration tool writes it; bad input throws.
        /// </summary>
        public TrendObject(string tagName, string trendType, string samplePeriodTime)
        {
            Name = tagName;
            TrendType = int.Parse(trendType, CultureInfo.InvariantCulture);
            SampleTime = TimeSpan.Parse(samplePeriodTime, CultureInfo.InvariantCulture);
            int dot = tagName.IndexOf('.');
            ChannelName = dot < 0 ? tagName : tagName.Substring(0, dot);
        }

        public string Name { get; }

        public string ChannelName { get; }

        public int TrendType { get; }

        public TimeSpan SampleTime { get; }

        public OPCServer OpcServer { get; set; }

        public DateTime NextSampleTimestamp { get; private set; }

        /// <summary>
        /// True until a first timestamp has been calculated, so a sample at start-up reads every
        /// tag; afterwards, whether the first timestamp lay after the time it was calculated at.
        /// </summary>
        public bool IsActive { get; private set; } = true;

        public bool CalculateFirstSampleTimestamp(DateTime timestampNow, DateTime startSamplingAt, TimeSpan offset)
        {
            if (TrendType == 1 || TrendType == 3)
            {
                NextSampleTimestamp = startSamplingAt + offset;
            }
            else
            {
                DateTime gridStart = timestampNow.Date + offset;
                long periods = (long)Math.Floor((double)(timestampNow - gridStart).Ticks / SampleTime.Ticks) + 1;
                NextSampleTimestamp = gridStart + TimeSpan.FromTicks(periods * SampleTime.Ticks);
            }

            IsActive = NextSampleTimestamp > timestampNow;
            return IsActive;
        }

        public void CalculateNextSampleTimestamp()
        {
            NextSampleTimestamp += SampleTime;
        }
    }
}
