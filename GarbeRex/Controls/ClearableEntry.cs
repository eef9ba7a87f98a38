/*
 * Subclasses Entry with no added behaviour.
 */
namespace GarbeRex.Controls
{
    public class ClearableEntry: Xamarin.Forms.Entry
    {
        public ClearableEntry()
        {
        }
    }
}
