/*
 * Holds one bindable string and raises PropertyChanged named "RoomIdPath" on every set, so bound
 * WPF controls refresh, even when the new value equals the old one.
 */
using System.ComponentModel;

namespace AVDTest
{
    /// <summary>
    /// MainWindow.xaml 中的 textBean 资源：textRommdi 绑定 RoomIdPath，申请房间的结果经它显示。
    /// </summary>
    public class Bean : INotifyPropertyChanged
    {
        private string roomIdPath;

        public event PropertyChangedEventHandler PropertyChanged;

        public string RoomIdPath
        {
            get { return roomIdPath; }
            set
            {
                roomIdPath = value;
                // With no subscribers the event is null, so this check keeps the setter from
                // throwing.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RoomIdPath"));
                }
            }
        }
    }
}
