namespace PhotoSelector
{
    /// <summary>
    /// The program's start: opens MainWindow.
    /// </summary>
    public partial class App
    {
    }
}
