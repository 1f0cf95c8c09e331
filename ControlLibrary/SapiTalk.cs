using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Controls;

namespace ControlLibrary
{
    // 音声合成 (System.Speech)
    public class SapiTalk
    {
        public class TalkInfo
        {
            public string Name { get; set; }
        }

        private readonly SpeechSynthesizer _synth;

        public bool Enable => _synth != null;   // 音声合成が使えるか
        public int AvatorNo { get; private set; }
        public bool Talk { get; set; }
        public string Tag { get; set; }

        public SapiTalk()
        {
            try
            {
                _synth = new SpeechSynthesizer();
                _synth.SetOutputToDefaultAudioDevice();
            }
            catch (Exception)
            {
                _synth = null;
            }
        }
        //-------------------------------------------------------------------------------------
        // lang (LCID の16進: "411" 日本語, "409" 英語) の話者一覧
        public Dictionary<int, TalkInfo> Talkers(string lang, int talker)
        {
            Dictionary<int, TalkInfo> list = new Dictionary<int, TalkInfo>();
            foreach (InstalledVoice voice in _synth.GetInstalledVoices())
            {
                if (!voice.Enabled || voice.VoiceInfo.Culture.LCID.ToString("x") != lang) continue;
                list.Add(list.Count, new TalkInfo { Name = voice.VoiceInfo.Name });
            }
            if (0 < list.Count) Select(list, list.ContainsKey(talker) ? talker : list.Keys.First());
            return list;
        }

        private void Select(Dictionary<int, TalkInfo> list, int no)
        {
            AvatorNo = no;
            _synth.SelectVoice(list[no].Name);
        }
        //-------------------------------------------------------------------------------------
        // 話者選択メニュー
        public void SetPopupMenu(Button button, Dictionary<int, TalkInfo> list)
        {
            if (list == null) return;
            ContextMenu menu = new ContextMenu();
            foreach (KeyValuePair<int, TalkInfo> pair in list)
            {
                MenuItem item = new MenuItem { Header = pair.Value.Name, IsChecked = pair.Key == AvatorNo };
                item.Click += (s, e) =>
                {
                    Select(list, pair.Key);
                    foreach (MenuItem m in menu.Items) m.IsChecked = m == item;
                    SetVoiceTip(button, list);
                };
                menu.Items.Add(item);
            }
            button.ContextMenu = menu;
        }

        public void SetVoiceTip(Button button, Dictionary<int, TalkInfo> list)
        {
            string tip = Tag + (Talk ? " ON" : " OFF");
            if (list != null && list.TryGetValue(AvatorNo, out TalkInfo info)) tip += "\n" + info.Name;
            button.ToolTip = tip;
        }
        //-------------------------------------------------------------------------------------
        public void Readaloud(string text, bool async)
        {
            if (async)
                _synth.SpeakAsync(text);
            else
                _synth.Speak(text);
        }

        public void SpeakAsyncCancelAll()
        {
            _synth.SpeakAsyncCancelAll();
        }
    }
}
