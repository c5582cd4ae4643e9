/*
 * Pairs a numeric reading with its range status.
 */
using System;

namespace Cybevel.Hardware.Devices.General
{
    public class ReadingValue
    {
        public ReadingValue(double value, ERangeStatus rangeStatus)
        {
            Value = value;
            RangeStatus = rangeStatus;
        }

        /// <summary>
        /// NaN gets ERangeStatus.None and every other value, including infinities, gets InRange, so
        /// FromDouble(1.5) is InRange and FromDouble(double.NaN) is None.
        /// </summary>
        public static ReadingValue FromDouble(double value)
        {
            if (Double.IsNaN(value))
            {
                return new ReadingValue(value, ERangeStatus.None);
            }
            else
            {
                return new ReadingValue(value, ERangeStatus.InRange);
            }
        }

        public double Value { get; private set; }
        public ERangeStatus RangeStatus { get; private set; }
    }
}
