/*
 * Edits a table of English-to-Chinese string pairs and applies them to the two script files of an
 * installed desktop app. The pairs are kept in a separator-delimited text file under Temp, one
 * file per OS choice, and are loaded into two grouped grids, one for main entries and one for
 * render entries; saving writes both back to the same file. Translating rewrites the files in Orig
 * into New by plain text replacement, kills the app, copies New over every resources\app folder
 * found under the install path taken from the registry, and restarts it. Restoring copies the Orig
 * files back into the folder of the running executable.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GithubDesktopZhTool
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Relative folder names, so all three resolve against the process working directory. Orig
        /// is the source for translation and is copied back on restore, New receives the translated
        /// output, and Temp holds the data files.
        /// </summary>
        private const string D_Orig = "Orig";
        private const string D_New = "New";
        private const string D_Temp = "Temp";
        private const string F_Temp = "Temp.csv";
        private const string F_MainPath = @"Orig\main.js";
        private const string F_RenderPath = @"Orig\renderer.js";
        private const string F_NmainPath = @"New\main.js";
        private const string F_NrenderPath = @"New\renderer.js";
        /// <summary>
        /// Field separator of the data file; each line is Key, Value, Group and Type joined by it.
        /// </summary>
        private const string C_Split = ">*.*<";
        private const bool IsUser = true;

        public MainWindow()
        {
            // Bindings resolve against the window itself, which exposes MenuDatas, RenderDatas and
            // SelectedIndex.
            this.DataContext = this;
            InitializeComponent();
            d_check.Visibility = Visibility.Collapsed;
            d_c1.Visibility = Visibility.Collapsed;
            d_c2.Visibility = Visibility.Collapsed;

            // The folders are created before the install lookup, which may close the window when
            // no install path is found.
            CheckDirectories();
            InitSoftWarePath();
        }

        /// <summary>
        /// Creates Temp, Orig and New when absent; CreateDirectory also succeeds on an existing
        /// folder, so the checks only skip the call.
        /// </summary>
        private void CheckDirectories()
        {
            // 创建文件夹
            if (!Directory.Exists(D_Temp))
            {
                Directory.CreateDirectory(D_Temp);
            }
            if (!Directory.Exists(D_Orig))
            {
                Directory.CreateDirectory(D_Orig);
            }
            if (!Directory.Exists(D_New))
            {
                Directory.CreateDirectory(D_New);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Both grids show their collections through the default view grouped by the Group
            // property, so rows sharing a Group appear under one header.
            menudg.ItemsSource = MenuDatas;
            var menuView = CollectionViewSource.GetDefaultView(MenuDatas);
            menuView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            renderdg.ItemsSource = RenderDatas;
            var renderView = CollectionViewSource.GetDefaultView(RenderDatas);
            renderView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            // Index 0 makes CurrentOSPath point at Temp\Temp.csv before InitDatas loads it.
            cb_os.SelectedIndex = 0;

            InitDatas();
        }

        void InitDatas()
        {
            UpdateDatas(CurrentOSPath());
        }

        /// <summary>
        /// Loads the data file at path into the two collections. Nothing is cleared when the file
        /// is missing, so rows already shown stay. Splitting on both \r and \n with empty entries
        /// removed handles CRLF endings and blank lines.
        /// </summary>
        void UpdateDatas(string path)
        {
            if (File.Exists(path))
            {
                var temp = File.ReadAllText(path);
                MenuDatas.Clear();
                RenderDatas.Clear();
                foreach (var dr in temp.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // StringSplitOptions.None keeps empty fields, so a line with an empty value
                    // still yields four parts. Lines with fewer parts are skipped, and parts past
                    // the fourth are ignored. For "a>*.*<b>*.*<g>*.*<render" the row goes to
                    // RenderDatas, as does any Type other than "main".
                    var arr = dr.Split(new string[] { C_Split }, StringSplitOptions.None);
                    if (arr.Length >= 4)
                    {
                        var model = new DataModel(arr[0], arr[1], arr[2], arr[3]);
                        if (model.Type == DataModel.Type_Main)
                        {
                            MenuDatas.Add(model);
                        }
                        else
                        {
                            RenderDatas.Add(model);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 新建一行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNew(object sender, RoutedEventArgs e)
        {
            // A _selectedIndex of 0 adds to the main table and any other value to the render
            // table; the placeholder row reaches disk only through OnSave.
            if (_selectedIndex == 0)
            {
                MenuDatas.Add(new DataModel("请输入英文内容", "请输入中文内容", "待分组", DataModel.Type_Main));
            }
            else
            {
                RenderDatas.Add(new DataModel("请输入英文内容", "请输入中文内容", "待分组", DataModel.Type_Render));
            }

        }

        /// <summary>
        /// 删除选中行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDel(object sender, RoutedEventArgs e)
        {
            if (_selectedIndex == 0)
            {
                // The pattern match skips the removal when nothing is selected; the selection is
                // cleared afterwards.
                if (menudg.SelectedItem is DataModel model)
                {
                    MenuDatas.Remove(model);
                    menudg.SelectedItem = null;
                }
            }
            else
            {
                if (renderdg.SelectedItem is DataModel model)
                {
                    RenderDatas.Remove(model);
                    renderdg.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            // Rows are written main first, then render, one per line with CRLF; the Mac and Linux
            // paths sit in subfolders, which are created here when missing.
            var data = "";
            // Keys and values must not contain C_Split or a line break, or UpdateDatas will split
            // them differently when reading the file back.
            foreach (var menu in MenuDatas)
            {
                data += menu.Key + C_Split + menu.Value + C_Split + menu.Group + C_Split + menu.Type + "\r\n";
            }
            foreach (var render in RenderDatas)
            {
                data += render.Key + C_Split + render.Value + C_Split + render.Group + C_Split + render.Type + "\r\n";
            }
            Directory.CreateDirectory(Path.GetDirectoryName(CurrentOSPath()));
            File.WriteAllText(CurrentOSPath(), data);
            MessageBox.Show("保存成功");
        }

        /// <summary>
        /// 汉化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnZh(object sender, RoutedEventArgs e)
        {
            progress.Minimum = 0;
            progress.Maximum = MenuDatas.Count + RenderDatas.Count;
            // Index 0 of cb_speed skips regeneration, reuses whatever is already in New and fills
            // the progress bar at once; any other index rebuilds New from Orig first.
            if (cb_speed.SelectedIndex == 0)
            {
                progress.Value = progress.Maximum;
            }
            else
            {
                await ProcessesAsync();
            }
            // Runs only after ProcessesAsync has finished writing New, since the copy reads those
            // files.
            GithubDesktopZh();
        }

        /// <summary>
        /// 还原
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEn(object sender, RoutedEventArgs e)
        {
            GithubDesktopEn();
        }

        /// <summary>
        /// 公众号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVx(object sender, RoutedEventArgs e)
        {
            var window = new VxWindow();
            window.Show();
        }

        /// <summary>
        /// Counts how often each key occurs in the Orig files and stores the count as text in
        /// RepeatCount, skipping keys that are blank after trimming. Any exception ends the count
        /// silently, and the progress bar is reset in every case.
        /// </summary>
        private async void OnCheck(object sender, RoutedEventArgs e)
        {
            progress.Minimum = 0;
            progress.Maximum = MenuDatas.Count + RenderDatas.Count;
            try
            {
                if (File.Exists(F_MainPath))
                {
                    var text = File.ReadAllText(F_MainPath);
                    foreach (var value in MenuDatas.Where(w => w.Key.Trim() != ""))
                    {
                        // Split count minus one equals occurrences, as empty parts are kept; for
                        // "AyA" split on "A" gives 3 parts, so 2.
                        value.RepeatCount = $"{text.Split(new string[] { value.Key }, StringSplitOptions.None).Length - 1}";
                        // The one-millisecond delay yields to the dispatcher so the progress bar
                        // can repaint between rows.
                        await Task.Delay(1);
                        progress.Value += 1;
                    }
                }
                if (File.Exists(F_RenderPath))
                {
                    var text = File.ReadAllText(F_RenderPath);
                    foreach (var value in RenderDatas.Where(w => w.Key.Trim() != ""))
                    {
                        value.RepeatCount = $"{text.Split(new string[] { value.Key }, StringSplitOptions.None).Length - 1}";
                        await Task.Delay(1);
                        progress.Value += 1;
                    }
                }
            }
            catch { }
            finally
            {
                progress.Value = 0;
            }

        }

        /// <summary>
        /// 配合 XAML 的绑定
        /// </summary>
        public ObservableCollection<DataModel> MenuDatas { get; } = new ObservableCollection<DataModel>();
        public ObservableCollection<DataModel> RenderDatas { get; } = new ObservableCollection<DataModel>();
        /// <summary>
        /// Picks which table OnNew and OnDel act on: 0 for main, anything else for render.
        /// </summary>
        private int _selectedIndex = 0;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                _selectedIndex = value;
            }
        }


        /// <summary>
        /// Install folder read from the registry; it is null until InitSoftWarePath finds it, and
        /// later serves as the working directory and the search root.
        /// </summary>
        string softWarePath = null;

        /// <summary>
        /// 初始化安装路径
        /// </summary>
        private void InitSoftWarePath()
        {
            // A null path shows a message and closes the window, since every later step needs the
            // install folder.
            GetSoftWare("GitHub Desktop", out softWarePath);
            if (softWarePath == null)
            {
                MessageBox.Show("GitHub Desktop 未找到，请确保 GitHub Desktop 被正确安装!");
                Close();
            }
        }

        /// <summary>
        /// 汉化
        /// </summary>
        private void GithubDesktopZh()
        {
            try
            {
                // Kills every running instance first, then copies each New file that exists over
                // main.js and renderer.js in the app folder of every resources match, overwriting
                // them; a missing New file leaves the installed copy as it is.
                KillProcess("GitHubDesktop");
                var pathes = FindAppPath();
                foreach (var path in pathes)
                {
                    string appPath = path + @"\app\";
                    if (File.Exists(F_NmainPath)) File.Copy(F_NmainPath, appPath + @"main.js", true);
                    if (File.Exists(F_NrenderPath)) File.Copy(F_NrenderPath, appPath + @"renderer.js", true);

                }
                // Restarts from the install folder and reports success; any exception is shown
                // instead, and the progress bar resets either way.
                StartProcess("GitHubDesktop.exe", softWarePath);
                MessageBox.Show("恭喜,汉化成功!");
            }
            catch (Exception ex)
            {
                MessageBox.Show("恭喜,汉化失败!\r\n" + ex.Message);
            }
            finally
            {
                progress.Value = 0;
            }
        }

        /// <summary>
        /// Collects folders whose name contains "resources" at depth one or two under the install
        /// path, e.g. install\resources and install\app-x\resources. Matching is a case-sensitive
        /// substring test, and an empty list means nothing gets copied.
        /// </summary>
        List<string> FindAppPath()
        {
            var dirs = Directory.GetDirectories(softWarePath);
            List<string> tempPathes = new List<string>();
            foreach (var dir in dirs)
            {
                if (Path.GetFileName(dir).Contains("resources")) tempPathes.Add(dir);
                if (Directory.Exists(dir))
                {
                    var dirs2 = Directory.GetDirectories(dir);
                    foreach (var dir2 in dirs2)
                    {
                        if (Path.GetFileName(dir2).Contains("resources")) tempPathes.Add(dir2);
                    }
                }
            }
            return tempPathes;
        }

        /// <summary>
        /// 还原
        /// </summary>
        private void GithubDesktopEn()
        {
            try
            {
                // The app is started and given a second so ProcessPath can read the executable
                // path from a running instance.
                StartProcess("GitHubDesktop.exe", softWarePath);
                Thread.Sleep(1000);
                // An empty result means the path could not be read, so restoring stops there.
                var newPath = ProcessPath("GitHubDesktop").Replace("GitHubDesktop.exe", "");
                if (newPath == "") throw new Exception("未能读取 GitHub Desktop 的运行路径");
                // For an executable at X\GitHubDesktop.exe this gives X\ and the target
                // X\resources\app\. Only this one folder is restored, whereas GithubDesktopZh
                // writes to every FindAppPath match.
                string appPath = newPath + @"resources\app\";

                // The Orig files overwrite the installed scripts, then the app is killed and
                // started again.
                if (File.Exists(F_MainPath)) File.Copy(F_MainPath, appPath + @"main.js", true);
                if (File.Exists(F_RenderPath)) File.Copy(F_RenderPath, appPath + @"renderer.js", true);
                KillProcess("GitHubDesktop");
                StartProcess("GitHubDesktop.exe", softWarePath);
                MessageBox.Show("恭喜,还原成功!");
            }
            catch (Exception ex)
            {
                MessageBox.Show("恭喜,还原失败!\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Searches the Uninstall key under each registry root, collecting
        /// DisplayName-to-InstallLocation pairs where both are non-empty; the first pair seen for a
        /// name is kept. It then returns true with the location of an entry whose name contains
        /// softWareName as a case-sensitive substring, or false with null.
        /// </summary>
        static bool GetSoftWare(string softWareName, out string softWarePath)
        {
            softWarePath = null;
            var rootKeys = new List<RegistryKey> {
                Registry.ClassesRoot,
                Registry.CurrentConfig,
                Registry.CurrentUser,
                Registry.LocalMachine,
                Registry.PerformanceData,
                Registry.Users
            };

            var dic = new Dictionary<string, string>();
            var uninstallRegPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

            foreach (var registryKey in rootKeys)
            {
                // Roots without the Uninstall path make OpenSubKey return null and are skipped;
                // every key is opened read-only.
                using (var uninstallKey = registryKey.OpenSubKey(uninstallRegPath, false))
                {
                    if (uninstallKey == null)
                    {
                        continue;
                    }
                    // 获取卸载项下一级的
                    if (uninstallKey.GetSubKeyNames() == null)
                    {
                        continue;
                    }
                    var subKeyNames = uninstallKey.GetSubKeyNames().ToList();
                    foreach (var keyName in subKeyNames)
                    {
                        // 获取卸载项下一级的 不同目录文件夹
                        using (var uninst = uninstallKey.OpenSubKey(keyName, false))
                        {
                            if (uninst == null)
                            {
                                continue;
                            }
                            var displayName = uninst.GetValue("DisplayName", "").ToString();
                            var installLocation = uninst.GetValue("InstallLocation", "").ToString();
                            if (!string.IsNullOrEmpty(installLocation) && !string.IsNullOrEmpty(displayName))
                            {
                                if (!dic.ContainsKey(displayName)) dic.Add(displayName, installLocation);
                            }
                        }
                    }
                }
            }

            if (dic.Count > 0)
            {
                foreach (var k in dic.Keys)
                {
                    if (k.Contains(softWareName))
                    {
                        softWarePath = dic[k];
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 启动进程
        /// </summary>
        /// <param name="exeName"></param>
        /// <param name="SoftWarePath"></param>
        static void StartProcess(string exeName, string SoftWarePath)
        {
            // Launches exeName with the install folder as working directory and returns without
            // waiting for the process.
            ProcessStartInfo pstartinfo = new ProcessStartInfo();
            pstartinfo.FileName = exeName;
            pstartinfo.WorkingDirectory = SoftWarePath;
            Process.Start(pstartinfo);
        }

        /// <summary>
        /// Returns the full executable path of a process with this name, taking the last one listed
        /// when several run. It returns "" when none runs or when reading MainModule throws.
        /// </summary>
        static string ProcessPath(string processName)
        {
            string path = "";
            try
            {
                Process[] myprocess = Process.GetProcessesByName(processName); //注意是无后缀的进程名
                foreach (Process thisproc in myprocess)
                {
                    path = thisproc.MainModule.FileName;
                }
            }
            catch
            {
            }
            return path;
        }

        /// <summary>
        /// Kills every process whose name, without extension, equals processName exactly; Kill
        /// returns without waiting for the process to exit.
        /// </summary>
        static void KillProcess(string processName)
        {
            //结束进程
            Process[] arrayProcess = Process.GetProcesses();
            foreach (Process p in arrayProcess)
            {
                if (p.ProcessName == processName)
                {
                    p.Kill();
                }
            }
        }

        /// <summary>
        /// Changing the OS choice reloads both tables from that OS's data file.
        /// </summary>
        private void OnOSChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDatas(CurrentOSPath());
        }


        /// <summary>
        /// Maps cb_os to a data file: 0 to Temp\Temp.csv, 1 to Temp\Mac\Temp.csv and 2 to
        /// Temp\Linux\Temp.csv. Any other index, such as -1 with nothing selected, gives "", for
        /// which File.Exists in UpdateDatas returns false.
        /// </summary>
        string CurrentOSPath()
        {
            switch (cb_os.SelectedIndex)
            {
                case 0: return D_Temp + @"\" + F_Temp;
                case 1: return D_Temp + @"\Mac\" + F_Temp;
                case 2: return D_Temp + @"\Linux\" + F_Temp;
                default: return "";
            }
        }

        /// <summary>
        /// Rebuilds New from Orig by applying every non-blank key as an ordinal replacement in
        /// table order, so order matters: an earlier key can consume text a later one needs. For
        /// example, once "Open" is replaced, a later "Open file" no longer matches. The file is
        /// rewritten after each row, and a missing Orig file leaves its New file as it was.
        /// </summary>
        private async Task ProcessesAsync()
        {
            if (File.Exists(F_MainPath))
            {
                var text = File.ReadAllText(F_MainPath);
                foreach (var value in MenuDatas.Where(w => w.Key.Trim() != ""))
                {
                    text = text.Replace(value.Key, value.Value);
                    File.WriteAllText(F_NmainPath, text);
                    await Task.Delay(1);
                    progress.Value += 1;
                }
            }
            if (File.Exists(F_RenderPath))
            {
                var text = File.ReadAllText(F_RenderPath);
                foreach (var value in RenderDatas.Where(w => w.Key.Trim() != ""))
                {
                    text = text.Replace(value.Key, value.Value);
                    File.WriteAllText(F_NrenderPath, text);
                    await Task.Delay(1);
                    progress.Value += 1;
                }
            }
        }
    }
}
