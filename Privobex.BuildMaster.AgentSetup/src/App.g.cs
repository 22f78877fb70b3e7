namespace Privobex.BuildMaster.Setup
{
    /// <summary>
    /// What the WPF markup compiler makes of App.xaml (the markup is not built here): the first page.
    /// </summary>
    public partial class App
    {
        public void InitializeComponent()
        {
            this.StartupUri = new Uri(@"UI\MainWindow.xaml", UriKind.Relative);
        }
    }
}
