/*
 * Message that carries a scanned barcode string, fixed at construction.
 */
using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Messages;

public class BarcodeScannedMessage
{
    public string Barcode { get; private set; }

    public BarcodeScannedMessage(string barcode) => Barcode = barcode;
}
