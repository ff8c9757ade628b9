using System.Windows.Controls;

namespace JalleLor
{
    //Блок видео: MainWindow задает только его видимость
    public class NewsLoaderControl2Block : UserControl
    {
    }
}
