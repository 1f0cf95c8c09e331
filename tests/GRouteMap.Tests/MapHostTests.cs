namespace GRouteMap.Tests
{
    public class MapHostTests
    {
        private const string RouteJson = """
            {
              "address1": "東京駅", "address2": "品川駅",
              "distance": "6.8 km", "duration": "15 分",
              "start": { "Latitude": 35.6812362, "Longitude": 139.7671248 },
              "end": { "Latitude": 35.6284713, "Longitude": 139.7387597 },
              "vSteps": [
                { "instructions": "南に進む", "distance": "1 km", "duration": "2 分",
                  "start": { "Latitude": 35.68, "Longitude": 139.76 },
                  "end": { "Latitude": 35.67, "Longitude": 139.76 } },
                { "instructions": "右折", "distance": "5.8 km", "duration": "13 分",
                  "start": { "Latitude": 35.67, "Longitude": 139.76 },
                  "end": { "Latitude": 35.6284713, "Longitude": 139.7387597 } }
              ]
            }
            """;

        [Fact]
        public void SetRoute_FillsRouteAsTheXmlSaveReadsIt()
        {
            MapHost host = new MainWindowViewModel("<html></html>").MapHost;
            Assert.True(string.IsNullOrEmpty(host.Route.distance));   // まだ経路なし → E_NoRoute

            host.SetRoute(RouteJson);

            DirectionsLeg route = host.Route;
            Assert.Equal("東京駅", route.address1);
            Assert.Equal("品川駅", route.address2);
            Assert.Equal("6.8 km", route.distance);
            Assert.Equal("15 分", route.duration);
            Assert.Equal(35.6812362, route.start.Latitude);
            Assert.Equal(139.7387597, route.end.Longitude);
            Assert.Equal(new[] { "南に進む", "右折" }, route.vSteps.ConvertAll(s => s.instructions));
            Assert.Equal("5.8 km", route.vSteps[1].distance);
            Assert.Equal(35.6284713, route.vSteps[1].end.Latitude);
        }

        [Fact]
        public void RouteChange_RaisesRouteChangedWithTheMessage()
        {
            MapHost host = new MapHost();
            string received = null;
            host.RouteChanged += (s, e) => received = e.Msg;

            host.RouteChange("route_changed");

            Assert.Equal("route_changed", received);
        }
    }
}
