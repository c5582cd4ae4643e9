/*
 * An ItemsRepeater that prompts relay commands on its elements to recheck CanExecute. This happens
 * when the last child is prepared, and again for the first child when the repeater loads. It also
 * removes each element from Children as the repeater clears it. All three handlers are attached in
 * the constructor.
 */
using ModernWpf.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cybevel.Core.ModernWpf.Controls;

public class PatchedItemsRepeater : ItemsRepeater
{
    public PatchedItemsRepeater()
    {
        ElementPrepared += ItemsRepeater_ElementPrepared;
        Loaded += ItemsRepeater_Loaded;
        ElementClearing += ItemsRepeater_ElementClearing;
    }

#pragma warning disable CA1821 // Remove empty Finalizers
    ~PatchedItemsRepeater()
#pragma warning restore CA1821 // Remove empty Finalizers
    {
        ElementPrepared -= ItemsRepeater_ElementPrepared;
        Loaded -= ItemsRepeater_Loaded;
    }

    private void ItemsRepeater_ElementPrepared(ItemsRepeater sender, ItemsRepeaterElementPreparedEventArgs args)
    {
        // Fires only for the element whose index equals Children.Count - 1. For example, index 4
        // with five children matches. An element whose Command is not an IRelayCommand is skipped.
        if (args.Index == sender.Children.Count - 1 && args.Element is ICommandSource commandSource 
                                                    && commandSource.Command is CommunityToolkit.Mvvm.Input.IRelayCommand command)
        {
            command.NotifyCanExecuteChanged();
        }
    }

    private void ItemsRepeater_Loaded(object sender, RoutedEventArgs e)
    {
        ItemsRepeater repeater = (ItemsRepeater)sender;

        // The count check stops an empty repeater from reading Children[0].
        if (repeater.Children.Count > 0 && repeater.Children[0] is ICommandSource commandSource
                                        && commandSource.Command is CommunityToolkit.Mvvm.Input.IRelayCommand command)
        {
            command.NotifyCanExecuteChanged();
        }
    }

    private void ItemsRepeater_ElementClearing(ItemsRepeater sender, ItemsRepeaterElementClearingEventArgs args)
    {
        // Removing each cleared element keeps Children.Count limited to live elements, which the
        // last-index test in ElementPrepared relies on.
        sender.Children.Remove(args.Element);
    }
}
