namespace Cybevel.Core.Utility
{
    /// <summary>
    /// A service that handles barcode inputs.
    /// </summary>
    public interface IBarcodeService
    {
        /// <summary>
        /// Asserts wether or not the system is currently scanning a barcode.
        /// </summary>
        bool ScanningBarcode { get; }
        
        /// <summary>
        /// Inputs a keyboard input for the system to process.
        /// </summary>
        /// <param name="inputCharacter"></param>
        void Input(char inputCharacter);
    }
}
