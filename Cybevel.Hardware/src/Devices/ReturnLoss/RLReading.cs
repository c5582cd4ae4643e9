/*
 * Holds one return-loss result: the RLa, RLb and RLtotal readings plus a length. The constructor
 * sets all four, the private setters keep them read-only from outside, and each is marked
 * JsonRequired.
 */
using Cybevel.Core.Attributes;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.ReturnLoss
{
    public class RLReading
    {
        public RLReading(ReadingValue rlA, ReadingValue rlB, ReadingValue rlTotal, double length)
        {
            RLa = rlA;
            RLb = rlB;
            RLtotal = rlTotal;
            Length = length;
        }

        [JsonRequired]
        public ReadingValue RLa { get; private set; }

        [JsonRequired]
        public ReadingValue RLb { get; private set; }

        [JsonRequired]
        public ReadingValue RLtotal { get; private set; }

        [JsonRequired]
        public double Length { get; private set; }
    }
}
