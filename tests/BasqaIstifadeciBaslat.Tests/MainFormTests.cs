/*
 * xUnit tests that open the real MainForm in the test process and drive it through controls found
 * by their visible text. APPDATA and ProgramFiles point at a fresh temp folder, where Install
 * writes a fake ibases.v8i and empty 1cv8.exe files. Environment variables, the clipboard and
 * Ky.ShotMode are shared by the whole process, so parallel runs are disabled, and Dispose restores
 * PATH and ShotMode and deletes the folder. Files are arranged before Open, and the form is
 * reopened to see new ones. Modal reaches ShowDialog windows through a timer, and two tests start
 * real processes: mono and a shell script.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObleRio.BasqaIstifadeciBaslat;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObleRio.Tests
{
    // MainForm proqramdakı kimi açılır; APPDATA və ProgramFiles testin öz qovluğuna yönəlir
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Three sections: a server base, a file base and a web connection, one for each branch of
        /// KyOneC.Bases.
        /// </summary>
        const string Bases = "[Anbar]\r\nConnect=Srvr=\"srv2\";Ref=\"anbar\";\r\n[Demo]\r\nConnect=File=\"C:\\Bases\\Demo\";\r\n[Web]\r\nConnect=ws=\"http://web/demo\";\r\n";
        const string Create = "▶  Əmri yarat / başlat";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "kytest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so Dispose can undo the PATH changes made by the runas test.
        /// </summary>
        readonly string _path = Environment.GetEnvironmentVariable("PATH");
        MainForm _form;

        public MainFormTests()
        {
            Directory.CreateDirectory(_dir);
            Environment.SetEnvironmentVariable("APPDATA", _dir);
            Environment.SetEnvironmentVariable("ProgramFiles", _dir);
            // Cleared so that only the temp folder is scanned for platforms.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
        }

        public void Dispose()
        {
            _form?.Dispose();
            Ky.ShotMode = false;
            Environment.SetEnvironmentVariable("PATH", _path);
            Directory.Delete(_dir, true);
        }

        // ibases.v8i (BOM ilə) və platforma qovluqları <versiya>\bin\1cv8.exe
        void Install(string bases, params string[] versions)
        {
            Directory.CreateDirectory(Path.Combine(_dir, "1C", "1CEStart"));
            // The file starts with a BOM. ReadAllLines with UTF-8 strips it, so the first line
            // still begins with [ and Anbar is found.
            File.WriteAllText(Path.Combine(_dir, "1C", "1CEStart", "ibases.v8i"), bases, new UTF8Encoding(true));
            foreach (var v in versions)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Exe(v)));
                // An empty file is enough, because Platforms only checks that the exe exists.
                File.WriteAllText(Exe(v), "");
            }
        }

        string Exe(string version) => Path.Combine(_dir, "1cv8", version, "bin", "1cv8.exe");

        /// <summary>
        /// Disposes any earlier form first. DoEvents lets pending layout and load messages run
        /// before controls are queried.
        /// </summary>
        void Open() { _form?.Dispose(); _form = new MainForm(); _form.Show(); Application.DoEvents(); }
        /// <summary>
        /// Lists every descendant control depth-first, each parent before its children.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        /// <summary>
        /// First throws when no control of that type has exactly this text, which fails the test.
        /// </summary>
        T Find<T>(string text) where T : Control => All(_form).OfType<T>().First(c => c.Text == text);
        void Click(string text) => Find<Button>(text).PerformClick();
        // Sol sütundakı yazının yanındakı sahə
        Control Field(string label)
        {
            var l = Find<Label>(label);
            var top = (TableLayoutPanel)l.Parent;
            // Expects the label in column 0 of a TableLayoutPanel and its field in column 1 of the
            // same row.
            return top.GetControlFromPosition(1, top.GetRow(l));
        }
        string[] Items(string label) => ((ComboBox)Field(label)).Items.Cast<object>().Select(i => i.ToString()).ToArray();
        /// <summary>
        /// Single fails unless there is exactly one multiline text box, the command output.
        /// </summary>
        string Out => All(_form).OfType<TextBox>().Single(t => t.Multiline).Text;
        /// <summary>
        /// The last non-blank line of the output, which the tests treat as the runas command.
        /// </summary>
        string Runas => Out.Split('\n').Select(l => l.Trim()).Last(l => l.Length > 0);

        // Modal pəncərəni (ShowDialog) açan əməldən sonra onu başlığı ilə tapır və close ilə bağlayır
        static Form Modal(string title, Action open, Action<Form> close)
        {
            Form seen = null;
            // A WinForms timer ticks on the UI thread even inside the nested message loop of
            // ShowDialog, so it can find the dialog while open() is still blocked.
            using (var t = new System.Windows.Forms.Timer { Interval = 100 })
            {
                t.Tick += (s, e) =>
                {
                    seen = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
                    // Stopped before close so the handler acts only once.
                    if (seen != null) { t.Stop(); close(seen); }
                };
                t.Start();
                open();
            }
            return seen;
        }

        [Fact]
        public void Start_ShowsHeaderFieldsAndStatusBar()
        {
            Open();
            Assert.Equal("Başqa İstifadəçi ilə Başlat – ObleRio", _form.Text);
            Assert.NotNull(Find<Button>("ObleRio haqqında"));
            Assert.NotNull(Find<LinkLabel>("ObleRio · 1C proqramlaşdırma və təhsil mərkəzi · tools.example"));
            Assert.Equal("OFFICE\\Muhasib", Field("Windows hesabı:").Text);
            Assert.StartsWith("Hesab və bazanı seçib", _form.Status);
        }

        [Fact]
        public void About_OpensFromHeaderWithVersion_BağlaClosesIt()
        {
            Open();
            string[] texts = null;
            var about = Modal("ObleRio haqqında", () => Click("ObleRio haqqında"), f =>
            {
                texts = All(f).Select(c => c.Text).ToArray();
                All(f).OfType<Button>().First(b => b.Text == "Bağla").PerformClick();
            });
            Assert.NotNull(about);
            Assert.Contains("Versiya " + typeof(MainForm).Assembly.GetName().Version + " · pulsuz tətbiq", texts);
            // Closing a window shown with ShowDialog hides it without disposing it, so this checks
            // that it was disposed after Bağla.
            Assert.True(about.IsDisposed);
        }

        [Fact]
        public void ScreenshotMode_WritesPngOfMainWindowOrAbout_AndExits()
        {
            var png = Path.Combine(_dir, "shot.png");
            Size Shot(string args)
            {
                File.Delete(png);
                // Runs the built program as a separate mono process with --kyshot=<png> plus the
                // extra arguments, and waits up to 60 seconds for it to exit by itself.
                using (var p = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\" --kyshot=" + png + args) { UseShellExecute = false }))
                    Assert.True(p.WaitForExit(60000));
                using (var img = Image.FromFile(png)) return img.Size;
            }
            Assert.True(Shot("").Width >= 900);              // əsas pəncərə: MinimumSize 900
            Assert.True(Shot(" --kyabout").Width < 900);     // haqqında pəncərəsi
        }

        [Fact]
        public void Sample_FillsTheCommand()
        {
            Open();
            // The typed value does not matter: the sample still uses OFFICE\Muhasib.
            Field("Windows hesabı:").Text = "X";
            Click("Nümunə");
            Assert.Contains("runas /user:OFFICE\\Muhasib \"\\\"", Out);
            Assert.StartsWith("NÜMUNƏ", _form.Status);
        }

        [Fact]
        public void Copy_PutsTheShownCommandOnClipboard_NothingWhenEmpty()
        {
            Open();
            // Nothing has been generated yet, so Kopyala leaves the first status unchanged.
            Click("Kopyala");
            Assert.StartsWith("Hesab və bazanı seçib", _form.Status);
            Click("Nümunə");
            Click("Kopyala");
            Assert.Equal("Kopyalandı.", _form.Status);
            Assert.Equal(Out, Clipboard.GetText());
        }

        [Fact]
        public void Lists_ShowRegisteredBasesAndPlatformsNewestFirst_OrFallbackEntries()
        {
            Open();
            // Before Install, each list holds a single fallback entry.
            Assert.Equal(new[] { "Ticaret (srv1c\\ticaret)" }, Items("1C bazası:"));
            Assert.Equal(new[] { "8.3.24.1548" }, Items("Platforma:"));
            Install(Bases, "8.3.9.2309", "8.3.24.1548");
            // A folder whose name is not a version and a version folder without bin\1cv8.exe; both
            // are expected to be left out.
            Directory.CreateDirectory(Path.Combine(_dir, "1cv8", "common"));
            Directory.CreateDirectory(Path.Combine(_dir, "1cv8", "8.3.25.1000"));   // bin\1cv8.exe yoxdur
            Open();
            Assert.Equal(new[] { "Anbar (srv2\\anbar)", "Demo (C:\\Bases\\Demo)", "Web (ws=\"http://web/demo\";)" }, Items("1C bazası:"));
            // Sorted by Version, not by text: 8.3.24 comes before 8.3.9 because 24 > 9.
            Assert.Equal(new[] { "8.3.24.1548", "8.3.9.2309" }, Items("Platforma:"));
        }

        [Fact]
        public void Bases_ArgOpensServerOrFileBase_NullForOtherConnections()
        {
            Install(Bases);
            // The ws= connection of Web matches neither branch, so its Arg is null.
            Assert.Equal(new[] { "/S\"srv2\\anbar\"", "/F\"C:\\Bases\\Demo\"", null }, KyOneC.Bases().Select(b => b.Arg));
        }

        [Fact]
        public void Create_BuildsRunasFromAccountNetonlyModeBaseAndPlatform()
        {
            Install(Bases, "8.3.24.1548");
            Open();
            // The spaces around the account and the extra parameter are expected to be trimmed in
            // the command.
            Field("Windows hesabı:").Text = " OFFICE\\Test ";
            Find<CheckBox>("/netonly (domen/şəbəkə hesabı)").Checked = true;
            ((ComboBox)Field("1C bazası:")).SelectedIndex = 1;
            ((ComboBox)Field("Rejim:")).SelectedIndex = 1;
            Field("Əlavə parametr:").Text = " /Lru ";
            Click(Create);
            // Index 1 picks the Demo file base and DESIGNER mode. The quotes around the exe and
            // the base are escaped as \" because the whole program line is a single quoted runas
            // argument.
            Assert.Equal("runas /netonly /user:OFFICE\\Test \"\\\"" + Exe("8.3.24.1548") + "\\\" DESIGNER /F\\\"C:\\Bases\\Demo\\\" /Lru\"", Runas);
            // Başqa növ qoşulma və əl ilə yazılmış platforma: formanın standart yolu və serveri; boş parametr əlavə olunmur
            ((ComboBox)Field("1C bazası:")).SelectedIndex = 2;
            ((ComboBox)Field("Platforma:")).SelectedIndex = -1;      // istifadəçi yazanda seçim olmur
            Field("Platforma:").Text = "8.3.99";
            // A blank parameter adds no trailing space before the closing quote.
            Field("Əlavə parametr:").Text = "  ";
            Find<CheckBox>("/netonly (domen/şəbəkə hesabı)").Checked = false;
            Click(Create);
            Assert.Equal("runas /user:OFFICE\\Test \"\\\"C:\\Program Files\\1cv8\\8.3.24.1548\\bin\\1cv8.exe\\\" DESIGNER /S\\\"srv1c\\ticaret\\\"\"", Runas);
        }

        [Fact]
        public void LaunchNow_StartsRunas_ErrorWithoutIt_NothingInShotMode()
        {
            var bin = Path.Combine(_dir, "bin");
            var log = Path.Combine(_dir, "runas.log");
            Directory.CreateDirectory(bin);
            // A shell script named runas.exe writes each argument on its own line. It writes to a
            // .tmp file and then moves it, so the log appears whole and the polling loop never
            // reads half a file.
            File.WriteAllText(Path.Combine(bin, "runas.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > " + log + ".tmp && mv " + log + ".tmp " + log + "\n");
            // The script needs the execute bit before it can be started.
            Process.Start("chmod", "+x " + Path.Combine(bin, "runas.exe")).WaitForExit();
            // Placed first on PATH so the form's runas call finds the script.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + _path);
            Install(Bases, "8.3.24.1548");
            Open();
            Field("Windows hesabı:").Text = "tester";
            Find<CheckBox>("İndi başlat (runas parolu özü soruşacaq)").Checked = true;
            Click(Create);
            Assert.StartsWith("runas başladıldı", _form.Status);
            // Polls for up to 100 × 100 ms = 10 seconds while the separate process writes the log.
            for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(100);
            var args = File.ReadAllLines(log);
            Assert.Equal(new[] { "/user:tester", "\"" + Exe("8.3.24.1548") + "\" ENTERPRISE /S\"srv2\\anbar\"" }, args);   // bazanın dırnaqları proqram arqumentini bölmür

            // PATH now holds only the temp folder, which has no runas, so starting it fails and
            // the form shows the error box titled runas başlamadı.
            Environment.SetEnvironmentVariable("PATH", _dir);
            Assert.NotNull(Modal("runas başlamadı", () => Click(Create), f => f.Close()));

            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + _path);
            File.Delete(log);
            // In shot mode nothing may be launched. The one-second wait gives a wrongly started
            // script time to write its log.
            Ky.ShotMode = true;
            Click(Create);
            Thread.Sleep(1000);
            Assert.False(File.Exists(log));
            Assert.StartsWith("Əmr hazırdır (önizləmə)", _form.Status);
        }
    }
}
