using System.Windows.Controls;

namespace ControlLibrary
{
    // 住所入力用の編集可能なコンボボックス
    public class ComboBoxAssist : ComboBox
    {
    }
}
