/*
 * Message that wraps one Log entry for delivery through the messenger.
 */
using Cybevel.Core.Logging;

namespace Cybevel.Core.Messages;

public class NewLogMessage
{
    public Log Log { get; private set; }

    public NewLogMessage(Log log) => Log = log;
}
