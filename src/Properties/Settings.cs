using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using ControlLibrary;

namespace GRouteMap.Properties
{
    // ユーザー設定 (作業フォルダの settings.json)
    public class Settings
    {
        // ユーザーごとの作業フォルダ (App.WorkPath)
        public static readonly string WorkPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GRouteMap");

        public static Settings Default { get; } = Load(Path.Combine(WorkPath, "settings.json"));

        private static readonly JsonSerializerOptions Options = new() { IncludeFields = true, WriteIndented = true };

        private string _file;

        public ObservableCollection<string> MRUList { get; set; } = new ObservableCollection<string>();
        public string Address1 { get; set; } = string.Empty;
        public string Address2 { get; set; } = string.Empty;
        public int Moving { get; set; } = 0;          // 0:車 1:自転車 3:徒歩
        public bool Highways { get; set; } = true;
        public bool Tolls { get; set; } = true;
        public string ApiKey { get; set; } = string.Empty;
        public string Start { get; set; } = string.Empty;
        public int Talker { get; set; } = 0;
        public bool Voice { get; set; } = false;
        public Win32API.WINDOWPLACEMENT MainWindow { get; set; }

        //-------------------------------------------------------------------------------------
        // 設定ファイルの読み込み (なければ既定値)
        public static Settings Load(string file)
        {
            Settings settings;
            try
            {
                settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(file), Options) ?? new Settings();
            }
            catch (Exception)
            {
                settings = new Settings();
            }
            settings._file = file;
            return settings;
        }

        public void SaveSetting()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonSerializer.Serialize(this, Options));
        }
        //-------------------------------------------------------------------------------------
        // 最近の場所: 先頭に置き、二重には入れない
        public bool AddPlace(string place)
        {
            if (string.IsNullOrWhiteSpace(place)) return false;

            int index = MRUList.IndexOf(place);
            if (index < 0)
                MRUList.Insert(0, place);
            else
                MRUList.Move(index, 0);
            return true;
        }
    }
}
