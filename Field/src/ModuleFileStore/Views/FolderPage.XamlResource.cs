// FolderPage (FolderPage.xaml.cs) is not a partial class: its own InitializeComponent loads
// FolderPage.xaml by type, so the XAML carries no x:Class and this ties the resource to the class.
[assembly: Xamarin.Forms.Xaml.XamlResourceId("Field.src.ModuleFileStore.Views.FolderPage.xaml", "src/ModuleFileStore/Views/FolderPage.xaml", typeof(Field.ModuleFileStore.Views.FolderPage))]
