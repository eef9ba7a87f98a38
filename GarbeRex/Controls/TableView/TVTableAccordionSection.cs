/*
 * Section variant whose rows go into a single Syncfusion accordion item instead of the base
 * section's inner stack.
 */
using Syncfusion.XForms.Accordion;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView
{
	public class TVTableAccordionSection : TVTableSection
	{
		public TVTableAccordionSection(bool hasLeftPadding = true) : base(true)
		{
			var accordion = new SfAccordion();
			var accordionItem = new AccordionItem();

			var stackLayout = new StackLayout()
			{
				Padding = new Thickness(hasLeftPadding ? Styles.FormStyles.ListItemPadding().Left : 0, 0, 0, 0),
				Spacing = 2
			};
			stackLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionCellBackgroundColor");
			accordionItem.Content = stackLayout;

			accordion.Items.Add(accordionItem);
			// Repointing Items sends Add, Remove and Count to the accordion's stack, while the
			// base's inner stack stays as an empty child.
			Items = stackLayout.Children;
			Children.Add(accordion);
		}
	}
}
