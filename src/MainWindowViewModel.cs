namespace GRouteMap
{
    public class MainWindowViewModel
    {
        private readonly string _page;

        public MainWindowViewModel(string page)
        {
            _page = page;
        }

        // マップのページ (HTML)
        public string Html => _page;

        // ページに渡すホストオブジェクト
        public MapHost MapHost { get; } = new MapHost();
    }
}
