using System.Collections.Generic;

namespace GRouteMap
{
    // 経路 (ページの JSON と同じ名前)
    public class DirectionsLeg
    {
        public string address1 { get; set; } = string.Empty;
        public string address2 { get; set; } = string.Empty;
        public string distance { get; set; } = string.Empty;
        public string duration { get; set; } = string.Empty;
        public LatLng start { get; set; }
        public LatLng end { get; set; }
        public List<DStep> vSteps { get; set; } = new List<DStep>();
    }
    //-----------------------------------------------------------------------------------------
    // 経路の各ステップ
    public class DStep
    {
        public string instructions { get; set; } = string.Empty;
        public string distance { get; set; } = string.Empty;
        public string duration { get; set; } = string.Empty;
        public LatLng start { get; set; }
        public LatLng end { get; set; }
    }
    //-----------------------------------------------------------------------------------------
    public struct LatLng
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
