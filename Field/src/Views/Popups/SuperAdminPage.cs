/*
 * A popup table of developer settings: two switches for translation display modes, a command that
 * copies untranslated keys to the clipboard, and a crash-reporting test. After the list is built,
 * the switches are wired to handlers. Each handler asks for confirmation because a reload is
 * needed. On cancel it puts the switch back; on confirm it stores the setting, closes this popup
 * and resets the modules tabbed page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Controls.Form;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.Views;
using Xamarin.Forms;

namespace Field.Views.Popups
{
	public class SuperAdminPage : TablePopupPage
	{
		public SuperAdminPage () : base ()
		{
			BindingContext = new object ();
			CloseWhenBackgroundIsClicked = true;
		}

		protected override List<FormSection> GetListItems ()
		{
			// The footer is rebuilt each time the list is requested, so it reflects the current
			// untranslated keys.
			TableFooterText = "Untranslated keys:\n\n" + Language.GetUnstranslatedKeysString ();

			var retVal = new List<FormSection> {
				new FormSection {
					Children = new List<FormEntry> {
						new BoolFormEntry { Label =  "Show translation keys", Value = Language.ShowTranslationKeys },
						new BoolFormEntry { Label = "Show double text", Value = Language.ShowDoubleText },
						new NavigateFormEntry { Label = "Copy untranslated keys", Clicked =  CopyUntranslatedText, CellAccessory = Common.Extensions.AccessoryType.None },
						new NavigateFormEntry { Label = "AppCenter crash test", Clicked =  RunCrashTest, CellAccessory = Common.Extensions.AccessoryType.None },
					}
				},
			};

			// Handlers are attached by position, so reordering the children changes which switch
			// gets which handler. A non-matching type is simply skipped.
			if (retVal [0].Children [0] is BoolFormEntry showTranslationKeysEntry)
				showTranslationKeysEntry.ValueChanged += OverrideTranlationChanged;

			if (retVal [0].Children [1] is BoolFormEntry showDoubleTextEntry)
				showDoubleTextEntry.ValueChanged += ShowExtraTextChanged;

			return retVal;
		}

		async void RunCrashTest ()
		{
			// A test error with two tag strings is reported first. The throw then raises an
			// exception that nothing here catches.
			CalbedexUtil.ReportError (new System.Exception ("This is a test. Does AppCenter error reporting work???"), new string[] { "HasFailed: true", "HasNotFailed: false" });

			throw new System.Exception ("This is a test. Does AppCenter work???");
		}

		void CopyUntranslatedText ()
		{
			DependencyServiceFactory.AppUtils.CopyToClipboard (Language.GetUnstranslatedKeysString ());
			DisplayAlert ($"Untranslated text are copied to clipboard!", null, "OK");
		}

		async void OverrideTranlationChanged (object sender, bool boolValue)
		{
			// Returns early when the switch already matches the stored setting. This avoids a
			// second prompt, for example if putting the switch back after a cancel raises
			// ValueChanged again.
			if (Language.ShowTranslationKeys == boolValue)
				return;

			var isSure = await AreYouSure ();
			if (!isSure) {
				(sender as BoolFormEntry).Value = !boolValue;
			} else {
				Language.ShowTranslationKeys = boolValue;
				ResetModulesTabbedPage ();
			}
		}

		async void ShowExtraTextChanged (object sender, bool boolValue)
		{
			if (Language.ShowDoubleText == boolValue)
				return;

			var isSure = await AreYouSure ();
			if (!isSure) {
				(sender as BoolFormEntry).Value = !boolValue;
			} else {
				Language.ShowDoubleText = boolValue;
				ResetModulesTabbedPage ();
			}
		}

		async void ResetModulesTabbedPage ()
		{
			// This popup is closed before the tabbed page is reset.
			await Navigation.PopPopupAsyncFixed (true);
			ModulesTabbedPage.ResetModulesTabbedPage ();
		}

		async Task<bool> AreYouSure ()
		{
			// True when "Reload pages" is chosen, false on Cancel.
			return await DisplayAlert ("A reload is required in order for the change to take effect", null, "Reload pages", "Cancel");
		}
	}
}
