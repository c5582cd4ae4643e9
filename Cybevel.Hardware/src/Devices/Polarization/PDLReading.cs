/*
 * Holds one reading as ILAverage and PDL doubles, set once in the constructor behind private
 * setters; PDLAndBRReading passes both to the base constructor and adds a BR ReadingValue.
 */
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.Polarization
{
    public class PDLReading
    {
        public PDLReading(double ilAverage, double pdl)
        {
            ILAverage = ilAverage;
            PDL = pdl;
        }

        public double ILAverage { get; private set; }

        public double PDL { get; private set; }
    }

    public class PDLAndBRReading : PDLReading
    {
        public PDLAndBRReading(double ilAverage, double pdl, ReadingValue br) : base(ilAverage, pdl)
        {
            BR = br;
        }

        public ReadingValue BR { get; private set; }
    }
}
