using System.Windows.Controls;

namespace GRouteMap
{
    // 音声ボタン (音声イメージを持つボタン)
    public class VoiceButton : Button
    {
    }
}
