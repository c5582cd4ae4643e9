/*
 * Pairs a wavelength, which is fixed once constructed, with a double Value that callers can set
 * and overwrite at any time.
 */
namespace Cybevel.Hardware.Devices.ReturnLoss
{
    internal class DUTIL
    {
        #region Constructors

        public DUTIL(int wavelength)
        {
            Wavelength = wavelength;
        }

        #endregion Constructors

        #region Properties

        public int Wavelength { get; private set; }

        public double Value { get; set; }

        #endregion Properties
    }
}
