/*
 * Keeps a rich view's Text in step with a shared string resolved from the TextRefreshAble
 * attribute. Init copies the current value once and then subscribes to changes, and OnRemoved
 * unsubscribes.
 */
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views
{
	public class UiRichViewEx : UiRichView
	{
		public SharedString TextRefreshAble;

		public static new void Parse(XNode node, DefinitionFile file)
		{
			UiRichView.Parse(node, file);

			DefinitionParser parser = new DefinitionParser(node);
			file[nameof(TextRefreshAble)] = parser.ParseString(nameof(TextRefreshAble));
		}


		protected override bool Init(object controller, object binding, DefinitionFile definition)
		{
			base.Init(controller, binding, definition);
			DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiRichViewEx));

			TextRefreshAble = DefinitionResolver.GetSharedString(Controller, Binding, file[nameof(TextRefreshAble)]);
			// Copies the initial value before subscribing; the handler does nothing when no shared
			// string was bound.
			TextRefreshAble_ValueChanged();

			if (TextRefreshAble != null)
				TextRefreshAble.ValueChanged += TextRefreshAble_ValueChanged;
			return true;
		}

		protected override void OnRemoved()
		{
			base.OnRemoved();
			if (TextRefreshAble != null)
				TextRefreshAble.ValueChanged -= TextRefreshAble_ValueChanged;
		}

		/// <summary>
		/// Each change to the shared string replaces the whole Text with its current value.
		/// </summary>
		private void TextRefreshAble_ValueChanged()
		{
			if (TextRefreshAble != null)
			{
				Text = TextRefreshAble.StringValue;
			}
		}
	}
}
