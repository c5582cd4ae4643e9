using Microsoft.Xaml.Behaviors.Input;
using System;

namespace Cybevel.Core.WPF.Triggers
{
    /// <summary>
    /// A <see cref="KeyTrigger"/> that only handles its first event and ignores all following ones.
    /// </summary>
    public class MultiRegisterKeyTrigger : KeyTrigger
    {
        /// <summary>
        /// The flag is never reset, so this instance fires at most once for its whole lifetime.
        /// </summary>
        bool hasFired = false;

        protected override void OnEvent(EventArgs eventArgs)
        {
            if(hasFired)
            {
                return;
            }

            base.OnEvent(eventArgs);
            // The flag is set only after base.OnEvent returns, so an exception in the invoked
            // actions leaves the trigger able to fire again.
            hasFired = true;
        }
    }
}
