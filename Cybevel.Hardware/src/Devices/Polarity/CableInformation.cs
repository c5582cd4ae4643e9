namespace Cybevel.Hardware.Devices.Polarity
{
    /// <summary>
    /// Describes information pertaining to cables and fibers.
    /// </summary>
    public class CableInformation
    {
        /// <summary>
        /// Constructs an object with number of fibers and offset.
        /// </summary>
        /// <param name="numberOfFibers">The number of fibers in the cable.</param>
        /// <param name="offset">The offset in fibers from the top of the link.</param>
        public CableInformation(int numberOfFibers, int offset)
        {
            // Neither value is range-checked here; callers get back exactly what they passed.
            NumberOfFibers = numberOfFibers;
            Offset = offset;
        }

        /// <summary>
        /// Gets the number of fibers in a cable.
        /// </summary>
        public int NumberOfFibers { get; private set; }

        /// <summary>
        /// Gets the offset of the cable to apply to test fibers in the cable. Describes fibers from the top of the link.
        /// </summary>
        public int Offset { get; private set; }
    }
}
