/*
 * Message that announces navigation to a view model, with an optional tag. Both values are fixed
 * at construction.
 */
using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Messages;

public class NavigatedMessage
{
    public IViewModel Destination { get; private set; }
    
    public string? Tag { get; private set; }

    public NavigatedMessage(IViewModel destination, string? tag)
    {
        Destination = destination;
        Tag = tag;
    }
}
