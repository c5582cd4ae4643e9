using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Services;

namespace OPMSample
{
    class Program
    {
        /// <summary>
        /// Finds and sets up one USB meter, reads every detector at each listed wavelength, then
        /// optionally logs all detectors at 1310nm.
        /// </summary>
        static async Task Main(string[] args)
        {
            // SETUP THE WAVELENGTHS TO READ
            List<int> readingWavelengths = new List<int> { 1310, 1550 };

            // Initialize the Hardware Detection Service
            IHardwareDetectionService hardwareDetectionService = new HardwareDetectionService();

            // Define this separately to store the variables that will be set in the loops
            List<Task<IReadOnlyList<double>>> loggingTasks = new List<Task<IReadOnlyList<double>>>();

            // Detect connected OPMs
            Console.WriteLine("Finding USB OPM...");
            List<IOPM> detectedOPMs = await hardwareDetectionService.DetectHardwareAsync<IOPM>(EConnectionTypesToDetect.USB); // Detect supported USB devices

            // With no USB meter found, the sample stops here. Later steps all need an initialized
            // device.
            if (!detectedOPMs.Any())
                throw new Exception("Could not find OPM.");

            // Only the first detected meter is used. Any other meters found are ignored.
            IOPM opm = detectedOPMs.First();

            // Initialize the OPM
            Console.WriteLine("OPM Found. Initializing...");
            // Initialization comes before any settings call. The settings and readings below
            // assume an initialized meter.
            await opm.InitializeAsync();
            Console.WriteLine("OPM initialized.");

            // Apply the device settings for all channels
            Console.WriteLine("Setting OPM reading settings...");
            await opm.SetAllDetectorResolutionsAsync(EResolution.ThreeDigits); // Sets all channels to the highest resolution
            await opm.SetAllDetectorAveragingTimesAsync(20);                  // Sets all channels averaging time to 20ms
            await opm.SetAllDetectorReadingModesAsync(EReadingMode.Power); // Set all detectors to read power; the gain set below makes it manual

            // Add additional settings as required for each channel

            // Set the gain for all channels.
            for (int ch = 0; ch < opm.NumberOfDetectors; ch++)
            {
                await opm.SetDetectorGainRangeAsync(ch, opm.Detectors[ch].GainRanges.Last());
            }

            Console.WriteLine("Done setting OPM reading settings.");

            // Perform readings on all detectors
            Console.WriteLine("Taking readings using the OPM...");
            // Each wavelength is applied to every detector before that pass reads them. The
            // readings for 1310nm come first, then 1550nm.
            foreach (int wavelength in readingWavelengths)
            {
                Console.WriteLine($"Setting all OPM detectors to {wavelength}nm...");

                // Set the wavelength for all detectors
                // Note that for each detector you can set different values and call ReadDetectorAsync to read the power on each detector
                await opm.SetAllDetectorWavelengthsAsync(wavelength);

                Console.WriteLine($"All OPM detectors set to {wavelength}nm."); 
                Console.WriteLine($"Reading all OPM detectors at {wavelength}nm.");

                // Read all detectors
                for (int ch = 0; ch < opm.NumberOfDetectors; ch++)
                {
                    Console.WriteLine($"Reading detector {ch} at {wavelength}nm...");
                    // The wavelength is passed again with the read, matching what was just set for
                    // all detectors.
                    double reading = await opm.ReadDetectorAsync(ch, wavelength);
                    Console.WriteLine($"Detector {ch} power at {wavelength}: {reading}");
                }
            }

            // Logging example
            Console.WriteLine("Log Detectors? Y for yes. Any other key to exit...");
            // Only the Y key starts logging. Any other key skips to the end of Main and exits.
            var key = Console.IsInputRedirected ? (ConsoleKey)char.ToUpperInvariant((char)Console.Read()) : Console.ReadKey().Key;
            if (key == ConsoleKey.Y)
            {
                Console.WriteLine();
                Console.WriteLine("Setting all OPM detectors to 1310nm...");
                // Set the wavelength for each channel
                await opm.SetAllDetectorWavelengthsAsync(1310);
                Console.WriteLine("All OPM detectors set to 1310nm.");

                // All logging tasks are started before any is awaited, so the detectors log at the
                // same time rather than one after another.
                for (int ch = 0; ch < opm.NumberOfDetectors; ch++)
                {
                    // Start logging each channel
                    loggingTasks.Add(opm.LogDetectorAsync(ch, 1000, opm.Detectors[ch].GainRanges.Last(), 100, ETriggerEdge.Rising, ETriggerBehaviourMode.FreeRun)); // 100 ms a point
                    Console.WriteLine($"Logging started for detector {ch}...");
                }

                // Wait for all logging to finish
                await Task.WhenAll(loggingTasks); //For each device you await on all the device tasks
                Console.WriteLine("Logging finished for all detectors.");

                // Print the results for all channels
                for (int ch = 0; ch < opm.NumberOfDetectors; ch++)
                {
                    Console.WriteLine($"Logging data for detector {ch}:");
                    // Indexing by ch works because tasks were added in detector order, one per
                    // detector. Reading Result does not block, since WhenAll above has already
                    // completed every task.
                    Console.WriteLine(String.Join(", ", loggingTasks[ch].Result));
                }

                Console.WriteLine("Press any key to exit...");
                if (!Console.IsInputRedirected)
                    Console.ReadKey();
            }
        }
    }
}
