using System.Windows;

namespace AVDTest
{
    public partial class App : Application
    {
    }
}
