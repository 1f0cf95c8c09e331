/*
 * Hosts a map page in a WebView2 control and drives it from WPF controls. On load, the page source
 * is decrypted from a file in App.External, and its placeholders are filled with the stored API
 * key and start position. The result goes into a MainWindowViewModel, whose HTML is served to
 * WebView2 from a private virtual host. Buttons, keys and the settings popup call JavaScript
 * functions in that page through ExecuteScriptAsync. The page reports back through the MapHost
 * host object's RouteChanged event, which refreshes the route list or speaks the message. Closing
 * is deferred until settings are saved and the browser process has exited, so its cache folder can
 * be deleted.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Xml;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using System.Text;
using System.Text.Json;
using ControlLibrary;

namespace GRouteMap
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Set just before the internal second Close call, so the Closing handler lets that call
        /// through instead of cancelling it again.
        /// </summary>
        private bool _canClose = false;
        /// <summary>
        /// True only while PrintToPdfAsync is awaited; the Closing handler asks before quitting,
        /// and PrintToPdfCmd refuses a second export while it is set.
        /// </summary>
        private bool isPrintToPdf = false;

        /// <summary>
        /// Filled only when VTalk.Enable is true at construction; otherwise it stays null and is
        /// passed on as such to the voice menu and tip helpers.
        /// </summary>
        public Dictionary<int, SapiTalk.TalkInfo> vTalkList { get; private set; }
        /// <summary>
        /// True only when speech is enabled and Talkers returned at least one entry; it gates the
        /// voice button and Voice_Click.
        /// </summary>
        private bool VoiceSupport = false;

        /// <summary>
        /// Created only when the effect file exists in App.External, so every use goes through a
        /// null check; it is disposed in the Closing handler.
        /// </summary>
        private System.Media.SoundPlayer MusicPlayer = null;
        private const string EffectFile = "decision.wav";

        /// <summary>
        /// Builds a new WindowInteropHelper on each read; before the window source exists it yields
        /// IntPtr.Zero, so callers rely on it only after SourceInitialized.
        /// </summary>
        private IntPtr Handle => new System.Windows.Interop.WindowInteropHelper(this).Handle;
        /// <summary>
        /// Null when the resource is missing or not a ContextMenu, which ShowContextMenu checks
        /// before touching items by index.
        /// </summary>
        private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;
        /// <summary>
        /// Exposes the settings' MRU collection directly, so AddPlace and DeletePlace_Click changes
        /// reach any binding without copying.
        /// </summary>
        public ObservableCollection<String> DataList => Properties.Settings.Default.MRUList;

        private ColorTheme _Theme = new ColorTheme();
        /// <summary>
        /// True until the first successful DispRoute, which forces SetParam to push the options to
        /// the page once even if the popup was never opened.
        /// </summary>
        private bool FirstParam = true;
        /// <summary>
        /// Toggled by F8 before it is sent, so the first press sends dispList(false).
        /// </summary>
        private bool RouteList = true;

        private SapiTalk VTalk = new SapiTalk();

        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;

            Title = Properties.Resources.M_Route;

            if (VTalk.Enable)
            {
                // The language code passed to Talkers is chosen from Lang.isJapan, together with
                // the last saved talker.
                vTalkList = VTalk.Talkers(Lang.isJapan ? "411" : "409", Properties.Settings.Default.Talker);
                VoiceSupport = 0 < vTalkList.Count;
                if (VoiceSupport)
                {
                    VTalk.Talk = Properties.Settings.Default.Voice;

                    FileInfo file = new FileInfo(Path.Combine(App.External, EffectFile));
                    // Missing effect file simply leaves MusicPlayer null, and VoiceSound then
                    // speaks without the sound.
                    if (file.Exists) MusicPlayer = new System.Media.SoundPlayer(file.FullName);
                }
            }

            // This runs even when voice is unsupported, so the button still gets its popup menu,
            // tag and disabled image from SetVoice.
            voiceBtn.IsEnabled = VoiceSupport;
            VTalk.SetPopupMenu(voiceBtn, vTalkList);
            VTalk.Tag = Lang.isJapan ? "音声" : "Voice";
            SetVoice();

            SourceInitialized += (s, e) => {
                // Restores the saved placement in SourceInitialized, when the window handle exists
                // but the window is not yet shown.
                Win32API.SetWindowPosition(Properties.Settings.Default.MainWindow, this);
            };

            // The first Close is cancelled so settings can be saved and the WebView2 process
            // awaited; _canClose then lets the second, internal Close pass straight through.
            // Without the flag the handler would cancel forever.
            Closing += async (s, e) =>
            {
                if (this._canClose) return;

                // PDF変換中の確認
                if (this.isPrintToPdf)
                {
                    // Answering No keeps the window open, and the PDF export continues.
                    if (MessageBoxResult.No == MsgBox.Show(this, Properties.Resources.M_PDFConvert,
                        this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question))
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                // Cancel must be set before the first await below, because WPF reads the event
                // args as soon as the async handler returns at that await.
                e.Cancel = true;
                // Hiding the window makes it disappear at once while the settings are saved and
                // the browser shuts down.
                this.Visibility = Visibility.Hidden;

                Properties.Settings.Default.Talker = VTalk.AvatorNo;
                // Pending speech is cancelled only when talking is on, so queued speech does not
                // continue after the window is gone.
                if (VTalk.Talk) VTalk.SpeakAsyncCancelAll();

                MusicPlayer?.Dispose();

                // Every value persisted here is read back next time: the position in
                // SourceInitialized, the addresses and voice in Loaded, and the constructor.
                Properties.Settings.Default.MainWindow = Win32API.GetWindowPosition(this);
                Properties.Settings.Default.Address1 = Address1.Text;
                Properties.Settings.Default.Address2 = Address2.Text;
                Properties.Settings.Default.Voice = VTalk.Talk;

                Properties.Settings.Default.SaveSetting();

                // WebView2 プロセスを待つ
                await CacheDelete();

                this._canClose = true;
                // This second Close re-enters the handler, which now returns at once because
                // _canClose is true.
                this.Close();
            };
        }
        //-------------------------------------------------------------------------------------
        private async Task CacheDelete()
        {
            // Reached with webView null only before the control exists; in that case nothing is
            // awaited or deleted.
            if (webView == null) return;
            try
            {
                // The process id must be read before Dispose, since CoreWebView2 is unusable once
                // the control is disposed.
                int ProcessId = Convert.ToInt32(webView.CoreWebView2.BrowserProcessId);

                using (var webViewProcess = Process.GetProcessById(ProcessId))
                {
                    webView.Dispose();  // WebView2 インスタンスの破棄
                    // Waiting for the browser process to exit comes before the deletion, because
                    // the running browser holds files in its user data folder.
                    await webViewProcess.WaitForExitAsync(); // プロセスの終了を待つ
                }
                // Adds a fixed 300 ms pause after the exit before the folder is removed.
                await Task.Delay(300);

                // Same path InitializeAsync passes as the user data folder, so only this window's
                // WebView2 data is deleted.
                string cache = Path.Combine(App.WorkPath, "cache");
                // Any failure, such as a missing CoreWebView2, a process that has already ended or
                // a locked file, is swallowed so closing always continues.
                if (Directory.Exists(cache)) Directory.Delete(cache, true);
            }
            catch (Exception) { }
        }
        //-------------------------------------------------------------------------------------
        private async Task InitializeAsync(MainWindowViewModel model)
        {
            //作業フォルダの中にキャッシュフォルダを作成して、それを userDataFolder に指定する。
            try
            {
                string cache = Path.Combine(App.WorkPath, "cache");
                // The null browser folder selects the installed WebView2 runtime; the second
                // argument places all browser data under App.WorkPath.
                var env = await CoreWebView2Environment.CreateAsync(null, cache);
                await webView.EnsureCoreWebView2Async(env);

                // Lets page script call into model.MapHost, which is how route events reach
                // OnMapHostRouteChanged.
                webView.CoreWebView2.AddHostObjectToScript("MapHost", model.MapHost);
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping("Marks", App.External,
                    CoreWebView2HostResourceAccessKind.Allow);

                // Only width changes matter: the map gets the window width minus 300, and the 280
                // px route panel is pushed right by the same amount. For example, width 1200 gives
                // a map of 900 px and a panel margin of 900 px.
                webView.SizeChanged += async (s, a) =>
                {
                    if (!a.WidthChanged) return;
                    double width = a.NewSize.Width - 300;
                    int widthR = 280;
                    await webView.ExecuteScriptAsync(
                        $"if(routeOK){{mapdiv.style.width = \"{width}px\"; route.style.width = \"{widthR}px\"; route.style.marginLeft = \"{width}px\";}}");
                };

                // Must run after EnsureCoreWebView2Async, because NavigateToLargeString uses
                // CoreWebView2 directly.
                NavigateToLargeString(model.Html);
            }
            catch (Exception ex)
            {
                MsgBox.Show(this, Properties.Resources.E_WebInit + "\n\n" + ex.Message, this.Title,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                // Closing here goes through the usual Closing handler, so settings are still saved
                // and the cache is cleaned.
                this.Close();
            }
        }
        //-------------------------------------------------------------------------------------
        public void NavigateToLargeString(string value)
        {
            // A fresh GUID host for each call keeps this interception from matching any real site
            // or an earlier call's host.
            var dummyUrl = Guid.NewGuid() + ".com";
            var webRoot = "https://" + dummyUrl + "/";
            // The filter covers every path on the host, but only Document requests; images and
            // scripts the page loads from this host are not intercepted.
            var filter = "*://" + dummyUrl + "/*";

            EventHandler<CoreWebView2WebResourceRequestedEventArgs> webResourceRequestedHandler = null;
            webResourceRequestedHandler = (s, e) =>
            {
                // Only the exact root URL is answered; other document requests under the filter
                // get no response from this handler.
                if (e.Request.Uri.Equals(webRoot, StringComparison.OrdinalIgnoreCase) == false) return;

                // The deferral keeps the request pending until Complete runs in finally, on both
                // the success path and the error path.
                var deferral = e.GetDeferral();
                try
                {
                    e.Response = webView.CoreWebView2.Environment.CreateWebResourceResponse(
                        new MemoryStream(Encoding.UTF8.GetBytes(value)), 200, "OK", "Content-Type: text/html; charset=utf-8");
                }
                catch (Exception)
                {
                    // If building the response throws, a 404 with no body is returned instead, so
                    // the request is not left unanswered.
                    e.Response = webView.CoreWebView2.Environment.CreateWebResourceResponse(null, 404, "Not found", "Content-Type: text/html; charset=utf-8");
                }
                finally
                {
                    deferral.Complete();
                }
            };

            EventHandler<CoreWebView2NavigationStartingEventArgs> navigationStartingEvent = null;
            navigationStartingEvent = (s, e) =>
            {
                // Navigation to the root itself keeps the handlers; any other target, such as a
                // link or a reload elsewhere, removes the filter and both handlers so they do not
                // pile up.
                if (e.Uri.Equals(webRoot, StringComparison.OrdinalIgnoreCase) == false)
                {
                    webView.CoreWebView2.RemoveWebResourceRequestedFilter(filter, CoreWebView2WebResourceContext.Document);
                    if (webResourceRequestedHandler != null)
                    {
                        webView.CoreWebView2.WebResourceRequested -= webResourceRequestedHandler;
                    }
                    if (navigationStartingEvent != null)
                    {
                        webView.CoreWebView2.NavigationStarting -= navigationStartingEvent;
                    }
                }
            };

            // The filter and handlers must be attached before Navigate, or the first request would
            // not be intercepted.
            webView.CoreWebView2.AddWebResourceRequestedFilter(filter, CoreWebView2WebResourceContext.Document);
            webView.CoreWebView2.WebResourceRequested += webResourceRequestedHandler;
            webView.CoreWebView2.NavigationStarting += navigationStartingEvent;
            webView.CoreWebView2.Navigate(webRoot);
        }
        //-------------------------------------------------------------------------------------
        async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Theme setup and the message hook come first, so theme changes are handled before the
            // page is built.
            _Theme.Setup(this, false, true);
            ChangeTheme();

            HwndSource src = HwndSource.FromHwnd(Handle);
            // Adds WndProc to the window's message chain; Handle is valid here because Loaded
            // follows SourceInitialized.
            src.AddHook(this.WndProc);

            // Restores the saved travel option: 0 and 1 select route0 and route1, and any other
            // stored value selects route2.
            switch (Properties.Settings.Default.Moving)
            {
                case 0:
                    this.route0.IsChecked = true;
                    this.route1.IsChecked = false;
                    this.route2.IsChecked = false;
                    break;
                case 1:
                    this.route0.IsChecked = false;
                    this.route1.IsChecked = true;
                    this.route2.IsChecked = false;
                    break;
                default:
                    this.route0.IsChecked = false;
                    this.route1.IsChecked = false;
                    this.route2.IsChecked = true;   // 徒歩
                    break;
            }
            this.cbHighways.IsChecked = Properties.Settings.Default.Highways;
            this.cbTolls.IsChecked = Properties.Settings.Default.Tolls;

            Address1.Text = Properties.Settings.Default.Address1;
            Address2.Text = Properties.Settings.Default.Address2;

            //マップのページを作る
            string iconFile = "gmap.ico";
            string apiKey = Properties.Settings.Default.ApiKey;
            string key = "DECRYPTION_KEY";
            // With no stored key, the dialog is shown once; the key is re-read from settings only
            // if the dialog returns true, otherwise the page gets an empty key.
            if (string.IsNullOrEmpty(apiKey))
            {
                ApiKeyDlg api = new() { Owner = this };
                if (api.ShowDialog() ?? false) apiKey = Properties.Settings.Default.ApiKey;
            }

            string initSource = string.Empty;

            FileInfo initFile = new FileInfo(Path.Combine(App.External, iconFile));
            // If the file is missing or Separation fails, initSource remains string.Empty and the
            // view model gets an empty page.
            if (initFile.Exists)
            {
                string iTmp = Path.GetTempFileName();
                // Separation writes into a temporary file, which is decrypted and then deleted; on
                // failure that temporary file stays in place.
                if (Crypt.Separation(initFile.FullName, iTmp))
                {
                    initSource = Crypt.DecryptUTF8(iTmp, key);
                    File.Delete(iTmp);
                }
            }

            // Fills the page template's placeholders: GOOGLE_API with the key and START_POS with
            // the saved start.
            string initScript = initSource.Replace("GOOGLE_API", apiKey);
            initScript = initScript.Replace("START_POS", Properties.Settings.Default.Start);

            this.DataContext = new MainWindowViewModel(initScript);
            MainWindowViewModel model = DataContext as MainWindowViewModel;
            if (model != null)
            {
                // The route event is subscribed before the page is created in InitializeAsync, so
                // no event from the page can arrive unhandled.
                model.MapHost.RouteChanged += OnMapHostRouteChanged;
                await InitializeAsync(model);
            }
        }
        //-------------------------------------------------------------------------------------
        private void ChangeTheme()  // テーマに合わせてブラシを変更します
        {
            // Called at load and from WndProc on each theme change; LocBrush is a window resource,
            // so elements that use it as a dynamic resource update at once.
            if (_Theme.DarkMode)
                this.Resources["LocBrush"] = Brushes.LightGreen;
            else
                this.Resources["LocBrush"] = Brushes.Blue;
        }
        //-------------------------------------------------------------------------------------
        #region ヘッダーメニュー処理
        private void Restores_Click(object sender, RoutedEventArgs e)
        {
            // Each menu command sends the matching WM_SYSCOMMAND to the window itself, so Windows
            // performs the restore, move, size, minimize or maximize as if chosen from the native
            // system menu.
            Win32API.SendMessage(this.Handle, Win32API.WM.SYSCOMMAND, new IntPtr(Win32API.SC.RESTORE), IntPtr.Zero);
        }
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            Win32API.SendMessage(this.Handle, Win32API.WM.SYSCOMMAND, new IntPtr(Win32API.SC.MOVE), IntPtr.Zero);
        }
        private void Size_Click(object sender, RoutedEventArgs e)
        {
            Win32API.SendMessage(this.Handle, Win32API.WM.SYSCOMMAND, new IntPtr(Win32API.SC.SIZE), IntPtr.Zero);
        }
        private void Minimum_Click(object sender, RoutedEventArgs e)
        {
            Win32API.SendMessage(this.Handle, Win32API.WM.SYSCOMMAND, new IntPtr(Win32API.SC.MINIMIZE), IntPtr.Zero);
        }
        private void Maximum_Click(object sender, RoutedEventArgs e)
        {
            Win32API.SendMessage(this.Handle, Win32API.WM.SYSCOMMAND, new IntPtr(Win32API.SC.MAXIMIZE), IntPtr.Zero);
        }
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // Opens WebView2's own print dialog for the current page.
            this.webView.CoreWebView2.ShowPrintUI();
        }
        private async void ScShot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CapturePreviewAsync writes PNG data into the stream, which must be rewound
                // before BitmapFrame reads it.
                using var stream = new MemoryStream();
                await webView.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream);
                stream.Position = 0;
                // OnLoad decodes the whole image immediately, so the frame stays valid after the
                // stream is disposed at the end of the block.
                var bitmapFrame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                Clipboard.SetImage(bitmapFrame);
                // The tip is shown only after the clipboard was set; any failure in capture or
                // copy is swallowed, with no message.
                MsgBox.PopupTip(this, Properties.Resources.M_ClipImage, PlacementMode.Center, 2000, 12);
            }
            catch (Exception) { }
        }
        private void Version_Click(object sender, RoutedEventArgs e)
        {
            App.AboutDlg(Handle);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns one placement at offset (0,0) with a vertical primary axis, so the popup's
        /// top-left corner lines up with its target's top-left corner.
        /// </summary>
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            return new[] { new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical) };
        }
        //-------------------------------------------------------------------------------------
        private void ShowContextMenu()
        {
            // The items are addressed by position, so the menu resource must keep this order;
            // index 3 is left in whatever state it has.
            if (SystemMenu == null) return;
            SystemMenu.PlacementTarget = this;
            // When maximized, only Restore is enabled; otherwise Move, Size and Maximize are
            // enabled instead.
            bool big = (System.Windows.WindowState.Maximized == this.WindowState);
            (SystemMenu.Items[0] as MenuItem).IsEnabled = big;      // 元に戻す
            (SystemMenu.Items[1] as MenuItem).IsEnabled = !big;      // 移動
            (SystemMenu.Items[2] as MenuItem).IsEnabled = !big;      // サイズ変更
            (SystemMenu.Items[4] as MenuItem).IsEnabled = !big;      // 最大化
            SystemMenu.IsOpen = true;
        }
        #endregion
        //-------------------------------------------------------------------------------------
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+Space arrives as a system key, so it is tested on SystemKey rather than Key, and
            // this custom menu is shown instead.
            if ((ModifierKeys.Alt == Keyboard.Modifiers) && (Key.Space == e.SystemKey))
            {
                ShowContextMenu();
                e.Handled = true;
                return;
            }

            if (Key.F4 == e.Key)    // APIキー設定
            {
                ApiKeyDlg api = new() { Owner = this };
                api.ShowDialog();
                e.Handled = true;
                return;
            }
            if (Key.F5 == e.Key)    // ブラウザで経路表示
            {
                // Both addresses must be non-empty, or the key does nothing and stays unhandled.
                if (string.IsNullOrEmpty(Address1.Text) || string.IsNullOrEmpty(Address2.Text)) return;
                string mode = "driving";
                // Maps the saved option to the travel mode of the external directions URL; any
                // value outside 0 to 3 keeps driving.
                switch (Properties.Settings.Default.Moving)
                {
                    case 0: mode = "driving"; break;    // 車
                    case 1: mode = "bicycling"; break;  // 自転車
                    case 2: mode = "transit"; break;    // 電車
                    case 3: mode = "walking"; break;    // 徒歩
                }
                Win32API.Execute(this.Handle, "open",
                    $"https://www.google.com/maps/dir/?api=1&origin={Uri.EscapeDataString(Address1.Text)}&destination={Uri.EscapeDataString(Address2.Text)}&travelmode={mode}",
                    null, null, Win32API.ShowCommands.SW_SHOW);
                e.Handled = true;
                return;
            }
            if (Key.F6 == e.Key)    // 計算
            {
                RouteButton_Click(this, null);
                e.Handled = true;
                return;
            }
            if (Key.F7 == e.Key)    // 印刷
            {
                Print_Click(this, null);
                e.Handled = true;
                return;
            }
            if (Key.F8 == e.Key)    // リスト表示
            {
                RouteList = !RouteList;
                dispList(RouteList);
                e.Handled = true;
                return;
            }
            if (Key.F9 == e.Key)    // PDF出力
            {
                // F9 always exports in landscape at scale 0.6.
                PrintToPdfCmd(true, 0.6);
                e.Handled = true;
                return;
            }
            if (Key.F10 == e.Key)    // webView イメージ クリップボード
            {
                ScShot_Click(this, null);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
        //-------------------------------------------------------------------------------------
        #region メッセージフック関連
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Forwards the message to the system-menu helper, which calls ShowContextMenu and may
            // set handled; the theme check runs on the same message afterwards.
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
            if (_Theme.CheckTheme(this, msg, lParam))
            {
                ChangeTheme();
                handled = true;
            }
            // Always returns zero; whether WPF treats the message as handled depends only on the
            // handled flag.
            return IntPtr.Zero;
        }
        #endregion
        //-------------------------------------------------------------------------------------
        private void Voice_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without voice support; when talking is on, pending speech is cancelled
            // before it is turned off.
            if (VoiceSupport)
            {
                if (VTalk.Talk) VTalk.SpeakAsyncCancelAll();
                VTalk.Talk = !VTalk.Talk;
                SetVoice();
            }
        }

        private void SetVoice()
        {
            VTalk.SetVoiceTip(voiceBtn, vTalkList);
            // An anonymous object is used as the button's DataContext so its bindings read BitMap;
            // the disabled image wins whenever voice is unsupported.
            voiceBtn.DataContext = new
            {
                BitMap = VoiceSupport ? (VTalk.Talk ? "./res/VoiceOn.png" : "./res/VoiceOff.png")
                         : "./res/VoiceDisable.png"
            };
        }

        private void OnMapHostRouteChanged(object sender, RouteChangeArgs e)    // 完了時のサウンド再生 
        {
            // The route_changed message waits 800 ms on the dispatcher before asking the page for
            // its route list; any other message is spoken only when talking is on.
            if ("route_changed" == e.Msg)
            {
                this.Dispatcher.InvokeAsync(async () =>
                {
                    await Task.Delay(800);
                    routeList();
                });
            }
            else if (VTalk.Talk)
            {
                VoiceSound(e.Msg);
            }
        }

        /// <summary>
        /// Cancels any current speech, then on the dispatcher plays the effect sound if present,
        /// waits one second and reads the message aloud.
        /// </summary>
        public void VoiceSound(string msg)
        {
            VTalk.SpeakAsyncCancelAll();
            this.Dispatcher.InvokeAsync(async () =>
            {
                if (MusicPlayer != null) MusicPlayer.Play();
                await Task.Delay(1000);
                VTalk.Readaloud(msg, true);
            });
        }
        //-------------------------------------------------------------------------------------
        private void CombBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in either address box starts the search at once and is marked handled, so the
            // combo box does not process it further.
            if (e.Key == Key.Enter)
            {
                DispRoute(Address1.Text, Address2.Text);
                e.Handled = true;
            }
        }
        private void DeletePlace_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element sits inside a ComboBoxItem whose Content is the place string;
            // that string is looked up in the MRU list.
            string place = (string)(Libs.FindAncestor<ComboBoxItem>(sender as FrameworkElement)).Content;
            int index = Properties.Settings.Default.MRUList.IndexOf(place);
            // A place no longer in the list is ignored; otherwise removing it updates DataList's
            // bindings.
            if (index < 0) return;
            Properties.Settings.Default.MRUList.RemoveAt(index);
        }

        #region ボタン・メニュー イベントハンドラ
        private void RouteButton_Click(object sender, RoutedEventArgs e)
        {
            DispRoute(Address1.Text, Address2.Text);
        }
        //-------------------------------------------------------------------------------------
        private bool SetParam()
        {
            // Route0 maps to 0 and route1 to 1; any other choice is stored as 3.
            int mode = (bool)route0.IsChecked ? 0 : (bool)route1.IsChecked ? 1 : 3;
            bool waypoints = true;
            bool highways = cbHighways.IsChecked ?? false;
            bool tolls = cbTolls.IsChecked ?? false;
            // Waypoints are always sent as true, and the script receives the negation of each
            // checkbox.
            setParam(mode, waypoints, !highways, !tolls);

            // The result compares the new options with the stored ones before they are
            // overwritten, so setClose_Click can skip recalculating when nothing changed.
            bool change = Properties.Settings.Default.Moving != mode ||
                          Properties.Settings.Default.Highways != highways ||
                          Properties.Settings.Default.Tolls != tolls;

            Properties.Settings.Default.Moving = mode;
            Properties.Settings.Default.Highways = highways;
            Properties.Settings.Default.Tolls = tolls;
            return change;
        }
        //-------------------------------------------------------------------------------------
        private void DispRoute(string addr1, string addr2)  // 経路検索
        {
            // AddPlace's result for each address drives the rest of this method; both calls run
            // before any check, so each address is offered to the list.
            bool add1 = Properties.Settings.Default.AddPlace(addr1);
            bool add2 = Properties.Settings.Default.AddPlace(addr2);

            Address1.Text = addr1;
            Address2.Text = addr2;
            // If exactly one address is accepted, the map moves to it before the warning about the
            // other one. For example, a good start and a bad arrival show the start and then the
            // W_ArrivalPoint message.
            if (add1 && !add2) moveMap(addr1);
            if (!add1 && add2) moveMap(addr2);

            if (!add1)
            {
                MsgBox.Show(this, Properties.Resources.W_StartPoint, this.Title,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Address1.Focus();
                return;
            }
            if (!add2)
            {
                MsgBox.Show(this, Properties.Resources.W_ArrivalPoint, this.Title,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Address2.Focus();
                return;
            }
            // Identical start and arrival are rejected after both were accepted, and focus moves
            // to the arrival box.
            if (addr1 == addr2)
            {
                MsgBox.Show(this, Properties.Resources.W_SamePoint, this.Title,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Address2.Focus();
                return;
            }
            // Options are pushed to the page only when the popup is open or on the first search;
            // otherwise the page keeps what it last received.
            if (popup.IsOpen || FirstParam) SetParam();
            dispRoute(addr1, addr2);
            FirstParam = false;
        }
        //-------------------------------------------------------------------------------------
        private void RevButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the two box texts are swapped; no search is started.
            string tmp = Address1.Text;
            Address1.Text = Address2.Text;
            Address2.Text = tmp;
        }
        //-------------------------------------------------------------------------------------
        private void AddMarker_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel model = DataContext as MainWindowViewModel;
            if (model == null) return;
            int no = model.MapHost.LastNo + 1;
            addMarker($"http://Marks/yellow{no}.png");
        }
        private void DelMarker_Click(object sender, RoutedEventArgs e)
        {
            removeMarker();
        }
        //-------------------------------------------------------------------------------------
        private void SetButton_Click(object sender, RoutedEventArgs e)
        {
            popup.PlacementTarget = (System.Windows.Controls.Button)sender;
            // The popup is anchored to whichever button was clicked, and each click toggles it.
            popup.IsOpen = !popup.IsOpen;
        }
        private void setClose_Click(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;
            // A route is redrawn only if an option changed, both addresses are filled and a search
            // has already run at least once.
            if (SetParam())
            {
                if (!string.IsNullOrEmpty(Address1.Text) && !string.IsNullOrEmpty(Address2.Text) && !FirstParam)
                    dispRoute(Address1.Text, Address2.Text);
            }
        }
        //-------------------------------------------------------------------------------------
        /// <summary>
        /// XML出力処理
        /// </summary>
        private void saveFile_Click(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;
            MainWindowViewModel model = DataContext as MainWindowViewModel;
            if (model == null) return;
            DirectionsLeg route = model.MapHost.Route;

            // An empty distance is taken to mean no route has been computed, so nothing is
            // written.
            if (string.IsNullOrEmpty(route.distance))
            {
                MsgBox.Show(this, Properties.Resources.E_NoRoute, this.Title,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            var sfd = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "XML Files|*.xml",
                Title = Properties.Resources.M_SaveFile
            };
            if (sfd.ShowDialog(this) == false) return;

            System.IO.Stream? stream;
            try
            {
                // OpenFile can throw for a path that cannot be written; the null then leads to the
                // same error message as a failed SaveFrame.
                stream = sfd.OpenFile();
            }
            catch (Exception)
            {
                stream = null;  // 書き込めないファイル
            }
            if ((stream == null) || !SaveFrame(stream, route))
            {
                MsgBox.Show( this, Properties.Resources.E_FileSave + "\n\n" + sfd.FileName, this.Title,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        // XML出力
        bool SaveFrame(System.IO.Stream stream, DirectionsLeg route)
        {
            // Writes the leg's addresses, totals and endpoint coordinates, then one numbered Step
            // element per entry in vSteps, all under one DirectionsLeg root.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            try
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartElement("DirectionsLeg");
                    writer.WriteElementString("Address1", route.address1);
                    writer.WriteElementString("Address2", route.address2);
                    writer.WriteElementString("TotalDistance", route.distance);
                    writer.WriteElementString("TotalDuration", route.duration);
                    // Coordinates use 7 decimals and the current culture's number format.
                    writer.WriteElementString("Address1_Latitude", $"{route.start.Latitude:F7}");
                    writer.WriteElementString("Address1_Longitude", $"{route.start.Longitude:F7}");
                    writer.WriteElementString("Address2_Latitude", $"{route.end.Latitude:F7}");
                    writer.WriteElementString("Address2_Longitude", $"{route.end.Longitude:F7}");

                    int countNo = 0;
                    foreach(DStep item in route.vSteps)
                    {
                        writer.WriteStartElement("Step");
                        // Steps are numbered from 1 in list order; the counter is raised before
                        // the No attribute is written.
                        countNo++;
                        writer.WriteAttributeString("No", countNo.ToString());
                        writer.WriteElementString("Instructions", item.instructions);
                        writer.WriteElementString("Distance", item.distance);
                        writer.WriteElementString("Duration",  item.duration);
                        writer.WriteElementString("S_Latitude", $"{item.start.Latitude:F7}");
                        writer.WriteElementString("S_Longitude", $"{item.start.Longitude:F7}");
                        writer.WriteElementString("E_Latitude", $"{item.end.Latitude:F7}");
                        writer.WriteElementString("E_Longitude", $"{item.end.Longitude:F7}");
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                // The writer has already been disposed and flushed when the stream is closed; any
                // exception while writing returns false.
                stream.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        //-------------------------------------------------------------------------------------
        //PDF保存（非同期）
        private async void PrintToPdfCmd(bool landscape = true, double scale = 0.6)
        {
            // Only one export may run at a time; a second request just reports that one is in
            // progress.
            if (isPrintToPdf)
            {
                MsgBox.Show(this, Properties.Resources.M_PDFOut, this.Title, 
                            MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            try
            {
                CoreWebView2PrintSettings settings = webView.CoreWebView2.Environment.CreatePrintSettings();
                //印刷方向を横向きにする
                settings.Orientation = landscape ? CoreWebView2PrintOrientation.Landscape : CoreWebView2PrintOrientation.Portrait;
                //印刷の倍率を設定する
                settings.ScaleFactor = scale;
                // The footer text is built from the M_FormTo format with the two addresses, and
                // printed because header and footer are switched on.
                settings.FooterUri = string.Format(Properties.Resources.M_FormTo, 
                                                    Address1.Text, Address2.Text);
                settings.ShouldPrintHeaderAndFooter = true;

                var sfd = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "PDF Files|*.pdf",
                    Title = Properties.Resources.M_SaveFile
                };
                // Cancelling the dialog ends the method without touching the flag.
                if (sfd.ShowDialog() == true)
                {
                    // The flag is set only while PrintToPdfAsync is awaited, which is when the
                    // Closing handler asks for confirmation.
                    this.isPrintToPdf = true;
                    //PDFに保存
                    bool result = await webView.CoreWebView2.PrintToPdfAsync(sfd.FileName, settings);
                    this.isPrintToPdf = false;
                    // PrintToPdfAsync's boolean result chooses between the success message and the
                    // warning.
                    MsgBox.Show(this, result ? Properties.Resources.M_PDFEnd : Properties.Resources.E_PDFEnd,
                        this.Title, MessageBoxButton.OK, result ? MessageBoxImage.Information : MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // 失敗時も PDF 変換中フラグを戻す
                this.isPrintToPdf = false;
                MsgBox.Show(this, Properties.Resources.E_PDFEnd + "\n" + ex.Message, this.Title,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion
        #region ブラウザー用 API

        /// <summary>
        /// Each call below runs a function in the page and does not wait for the script's result;
        /// booleans are lowercased into JavaScript true and false.
        /// </summary>
        public async void dispList(bool disp)   // マップレフトリストの表示/非表示
        {
            await webView.ExecuteScriptAsync($"dispList({disp.ToString().ToLower()})");
        }
        public async void routeList()           // マップ ルートのレフトリスト表示
        {
            await webView.ExecuteScriptAsync("routeList()");
        }
        public async void moveMap(string place) // マップの移動
        {
            // JsonSerializer turns the place into a quoted, escaped JavaScript string literal, and
            // null is sent as an empty string.
            await webView.ExecuteScriptAsync("moveMap(" + JsonSerializer.Serialize(place ?? string.Empty) + ")");
        }
        public async void setParam(int mode, bool waypoints, bool highways, bool tolls) // ルート タイプ： 車、自転車、公共交通機関、徒歩
        {
            await webView.ExecuteScriptAsync($"setParam({mode},{waypoints.ToString().ToLower()},{highways.ToString().ToLower()},{tolls.ToString().ToLower()})");
        }
        public async void dispRoute(string from, string to) // 経路検索  
        {
            // Both addresses are serialized like in moveMap, so quotes or line breaks in user
            // input cannot break the script.
            await webView.ExecuteScriptAsync($"dispRoute({JsonSerializer.Serialize(from ?? string.Empty)},{JsonSerializer.Serialize(to ?? string.Empty)})");
        }
        public async void addMarker(string markerIcon)      // マーカーを追加する  
        {
            // The icon URL is put between double quotes as given, without serialization.
            await webView.ExecuteScriptAsync("addMarker(\"" + markerIcon + "\")");
        }
        public async void removeMarker()                    // マーカーを削除する 
        {
            await webView.ExecuteScriptAsync("removeMarker()");
        }
        #endregion
    }
}
