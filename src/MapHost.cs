using System;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace GRouteMap
{
    // ページ (script) から "MapHost" として呼ばれるホストオブジェクト
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class MapHost
    {
        public event EventHandler<RouteChangeArgs> RouteChanged;

        // ページが最後に置いたマーカーの番号
        public int LastNo { get; set; }

        // 最後に表示した経路
        public DirectionsLeg Route { get; private set; } = new DirectionsLeg();

        //-------------------------------------------------------------------------------------
        // 経路 (JSON) の受け取り
        public void SetRoute(string json)
        {
            Route = JsonSerializer.Deserialize<DirectionsLeg>(json) ?? new DirectionsLeg();
        }

        // ページからのメッセージ ("route_changed" または音声案内の文)
        public void RouteChange(string msg)
        {
            RouteChanged?.Invoke(this, new RouteChangeArgs(msg));
        }
    }
    //-----------------------------------------------------------------------------------------
    public class RouteChangeArgs : EventArgs
    {
        public string Msg { get; }

        public RouteChangeArgs(string msg)
        {
            Msg = msg;
        }
    }
}
