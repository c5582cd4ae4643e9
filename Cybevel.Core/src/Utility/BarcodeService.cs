using CommunityToolkit.Mvvm.Messaging;
using Cybevel.Core.Logging;
using Cybevel.Core.Messages;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Core.Utility;

/// <summary>
/// Tells scanner input from typing by timing: characters arriving within 25 ms of each other make
/// up one barcode.
/// </summary>
public class BarcodeService : IBarcodeService
{
    public bool ScanningBarcode { get; private set; }

    private readonly IMessenger messenger;
    private readonly ILoggingService loggingService;

    private string barcode;
    private const int CHARACTER_DELAY = 25;

    private Timer? timer;
    private readonly TaskFactory factory;

    public BarcodeService(ILoggingService loggingService, IMessenger messenger)
    {
        this.loggingService = loggingService;
        this.messenger = messenger;

        barcode = string.Empty;
        // Captures the constructing thread's context, so it must be built on the UI thread.
        // Logging and sending then run there, not on the timer's thread.
        factory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
        timer = new Timer(HandleScanTimeElapsed, null, Timeout.Infinite, Timeout.Infinite);
    }

    public void Input(char inputCharacter)
    {
        //we have recieved another character
        //re-start the timer, until it fully elapses,
        //we should be considered to be scanning
        timer.Change(CHARACTER_DELAY, Timeout.Infinite);

        //if we already have another character pending, we are scanning
        if (barcode.Length > 0)
        {
            ScanningBarcode = true;
        }

        //regardless of all else, new input means more or
        //new characters were received.
        barcode = barcode + inputCharacter.ToString();
    }

    private void HandleScanTimeElapsed(object state)
    {
        var scannedBarcode = barcode.Trim();

        // A single character is treated as a keypress and dropped. The check uses untrimmed text,
        // so one character plus a trailing newline still counts.
        if (barcode.Length > 1)
        {
            factory.StartNew(() =>
            {
                loggingService.Log(ELogLevel.Info, $"Barcode scanned: {scannedBarcode}");
                messenger.Send(new BarcodeScannedMessage(scannedBarcode));
            });
        }
        else
        {
            //nothing to do
        }

        // Reset after each burst so the next burst starts empty.
        barcode = string.Empty;
        ScanningBarcode = false;

    }
}
