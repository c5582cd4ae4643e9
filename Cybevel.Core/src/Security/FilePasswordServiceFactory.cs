/*
 * Creates FilePasswordService instances for any given file path, passing each one the logging
 * service given to the factory.
 */
using Cybevel.Core.Logging;

namespace Cybevel.Core.Security
{
    public class FilePasswordServiceFactory
    {
        private readonly ILoggingService loggingService;
        public FilePasswordServiceFactory(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
        }

        public FilePasswordService CreateFilePasswordService(string path)
        {
            return new FilePasswordService(path, loggingService);
        }
    }
}
