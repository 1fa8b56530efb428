/*
 * Shows the user's saved task filters as a selectable list. Picking one opens a task list for that
 * filter, and the list reloads each time the page reappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Field.Service;
using Field.ViewModels;
using Common.ViewModels;
using Common.Views;

namespace Field.Views
{
	internal class CustomTaskFiltersPage : SelectItemPage
	{
		private CustomTaskFiltersViewModel ViewModel => base.ViewModel as CustomTaskFiltersViewModel;
		private bool justCreated = true;

		public CustomTaskFiltersPage( ) : base( L.T( "Saved filters" ), new CustomTaskFiltersViewModel( ) )
		{
			BindingContext = ViewModel;
			TopStatusBarEnabled = true;
			ViewModel.Update( true, false );
		}

		protected override void OnItemSelected( ListItem selectedItem )
		{
			if ( selectedItem?.Data is APP_CustomTaskFilter customFilter )
				Navigation.PushAsyncFixed( new TaskListPage( customFilter ) );
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The first appearance skips the reload because the constructor has already loaded the
			// list.
			if ( !justCreated )
				this.ViewModel?.Update( false, true );
			justCreated = false;
		}
	}
}
