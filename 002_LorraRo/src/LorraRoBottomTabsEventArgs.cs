/*
 * Tap event arguments for the bottom tabs that also carry the index of the tapped tab.
 */
namespace LorraRo
{
    public class LorraRoBottomTabsEventArgs : Microsoft.Maui.Controls.TappedEventArgs
    {
        /// <summary>
        /// The value is -1 until it is set.
        /// </summary>
        public int TabIndex = -1;
        public LorraRoBottomTabsEventArgs(object o, Microsoft.Maui.Controls.TappedEventArgs e) : base (o)
        {
        }
    }
}
