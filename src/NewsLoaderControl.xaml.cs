/*
 * Downloads a text list of headlines, one per line as headline#link, and adds each as a clickable
 * TextBlock that passes its link to Process.Start; any error leaves one failure message.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalleLor
{
    public partial class NewsLoaderControl : UserControl
    {
        public NewsLoaderControl()
        {
            InitializeComponent();
        }

        //Файл новостей: строка на новость, заголовок#ссылка
        public void SetNews(string url)
        {
            try
            {
                var lines = Utils.Utils.GetHTTP(url).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach(var line in lines)
                {
                    var parts = line.Split('#');
                    // A line with no '#' throws here, and the catch then also removes headlines
                    // added from earlier lines.
                    var link = parts[1];
                    var item = new TextBlock { Text = parts[0], Cursor = Cursors.Hand };
                    item.MouseDown += (sender, e) => Process.Start(link);
                    spNews.Children.Add(item);
                }
            }
            catch(Exception)
            {
                spNews.Children.Clear();
                spNews.Children.Add(new TextBlock { Text = "Не удалось загрузить новости" });
            }
        }
    }
}
