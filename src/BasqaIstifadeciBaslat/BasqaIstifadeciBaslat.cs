/*
 * Builds a runas command line that starts the 1C client executable under another Windows account,
 * shows it as batch-style text in a read-only box, and can also launch it. The constructor fills
 * the account, base, platform, mode and extra-parameter inputs, adding fixed fallback entries when
 * the helper lists are empty. Go reads the inputs through Exe and BaseArg, composes the quoted
 * command and writes the preview. It starts runas.exe with the same arguments only when the launch
 * box is ticked outside screenshot mode. No password passes through the form, because runas
 * prompts for it. PrepareShot sets a fixed sample state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObleRio.BasqaIstifadeciBaslat
{
    public class MainForm : KyForm
    {
        const string AboutText =
            "1C-ni başqa bir Windows hesabı altında başlatmaq üçün runas əmrini yaradır (test və hüquq yoxlaması üçün).\n\n" +
            "Bir istifadəçinin gördüyü ekranı/hüquqları yoxlamaq, domen hesabı ilə serverə qoşulmağı sınamaq lazım olanda. Parol heç vaxt bu proqrama daxil edilmir — runas özü soruşur. Standart rejim: əmri göstər.";
        /// <summary>
        /// Editable drop-down. BaseArg uses only a selected KyOneC.Base item, so text typed by hand
        /// is not read.
        /// </summary>
        readonly ComboBox _base = new ComboBox();
        readonly ComboBox _platform = new ComboBox();
        readonly ComboBox _mode = new ComboBox();
        readonly TextBox _user = new TextBox();
        readonly TextBox _extra = new TextBox();
        readonly TextBox _out = new TextBox();
        readonly CheckBox _netonly = new CheckBox { Text = "/netonly (domen/şəbəkə hesabı)", AutoSize = true, Margin = new Padding(0, 6, 0, 0) };
        /// <summary>
        /// When ticked, Go starts runas.exe as well as showing the command.
        /// </summary>
        readonly CheckBox _real = new CheckBox { Text = "İndi başlat (runas parolu özü soruşacaq)", AutoSize = true, ForeColor = Ky.Red, Margin = new Padding(0, 6, 0, 0) };

        public MainForm()
            : base("Başqa İstifadəçi ilə Başlat", "1C-ni runas ilə başqa Windows hesabı altında başladın", AboutText)
        {
            var top = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, Padding = new Padding(0, 6, 0, 6) };
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160));
            _user.Width = 440; _user.Text = "OFFICE\\Muhasib"; _user.Margin = new Padding(0, 5, 0, 0);
            _user.Font = Ky.UiFont;
            _base.DropDownStyle = ComboBoxStyle.DropDown; _base.Width = 440; _base.Margin = new Padding(0, 5, 0, 0);
            foreach (var b in KyOneC.Bases()) _base.Items.Add(b);
            // The fallback entry is a plain string, so the cast in BaseArg yields null and its
            // fixed /S argument is used. It also keeps SelectedIndex = 0 from throwing on an empty
            // list.
            if (_base.Items.Count == 0) _base.Items.Add("Ticaret (srv1c\\ticaret)");
            _base.SelectedIndex = 0;
            _platform.DropDownStyle = ComboBoxStyle.DropDown; _platform.Width = 440; _platform.Margin = new Padding(0, 5, 0, 0);
            foreach (var p in KyOneC.Platforms()) _platform.Items.Add(p);
            // Same pattern as the base list: the string fallback makes Exe return its fixed path,
            // and it keeps the index assignment valid.
            if (_platform.Items.Count == 0) _platform.Items.Add("8.3.24.1548");
            _platform.SelectedIndex = 0;
            // DropDownList allows only the two entries. Go maps index 1 to DESIGNER and any other
            // index to ENTERPRISE.
            _mode.DropDownStyle = ComboBoxStyle.DropDownList; _mode.Width = 440; _mode.Margin = new Padding(0, 5, 0, 0);
            _mode.Items.AddRange(new object[] { "ENTERPRISE (müəssisə rejimi)", "DESIGNER (konfiqurator)" });
            _mode.SelectedIndex = 0;
            _extra.Width = 440; _extra.Margin = new Padding(0, 5, 0, 0); _extra.Font = Ky.UiFont; _extra.Text = "";

            // Caption factory for column 0. The bare labels in rows 1 and 6 keep the two
            // checkboxes in column 1 under the inputs.
            Label L(string t) { return new Label { Text = t, AutoSize = true, ForeColor = Ky.Gray, Anchor = AnchorStyles.Left, Margin = new Padding(0, 9, 8, 0) }; }
            top.Controls.Add(L("Windows hesabı:"), 0, 0); top.Controls.Add(_user, 1, 0);
            top.Controls.Add(new Label { AutoSize = true }, 0, 1); top.Controls.Add(_netonly, 1, 1);
            top.Controls.Add(L("1C bazası:"), 0, 2); top.Controls.Add(_base, 1, 2);
            top.Controls.Add(L("Platforma:"), 0, 3); top.Controls.Add(_platform, 1, 3);
            top.Controls.Add(L("Rejim:"), 0, 4); top.Controls.Add(_mode, 1, 4);
            top.Controls.Add(L("Əlavə parametr:"), 0, 5); top.Controls.Add(_extra, 1, 5);
            top.Controls.Add(new Label { AutoSize = true }, 0, 6); top.Controls.Add(_real, 1, 6);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 44, WrapContents = false, Padding = new Padding(0, 6, 0, 6) };
            buttons.Controls.Add(Ky.Btn("▶  Əmri yarat / başlat", true, (s, e) => Go()));
            buttons.Controls.Add(Ky.Btn("Nümunə", false, (s, e) => PrepareShot()));
            // Copies only when there is output, because Clipboard.SetText rejects an empty string.
            buttons.Controls.Add(Ky.Btn("Kopyala", false, (s, e) => { if (_out.TextLength > 0) { Clipboard.SetText(_out.Text); Status = "Kopyalandı."; } }));

            _out.Multiline = true; _out.ReadOnly = true; _out.ScrollBars = ScrollBars.Both; _out.WordWrap = false;
            _out.Dock = DockStyle.Fill; _out.Font = Ky.Mono; _out.BackColor = Color.White; _out.BorderStyle = BorderStyle.FixedSingle;

            // The Fill control is added first because docking is applied from the last added
            // control: top takes the upper edge, buttons go under it, and the output box fills the
            // rest.
            Body.Controls.Add(_out);
            Body.Controls.Add(buttons);
            Body.Controls.Add(top);
            Status = "Hesab və bazanı seçib əmri yaradın. Real başlatma üçün qutunu işarələyin (parolu runas özü soruşur).";
        }

        /// <summary>
        /// Returns the selected platform's Exe. If the selection is not a KyOneC.Platform, such as
        /// the string fallback or typed text, it returns a fixed default path.
        /// </summary>
        string Exe()
        {
            var p = _platform.SelectedItem as KyOneC.Platform;
            return p != null ? p.Exe : @"C:\Program Files\1cv8\8.3.24.1548\bin\1cv8.exe";
        }

        /// <summary>
        /// Falls back to a fixed server argument when no KyOneC.Base is selected or the selected
        /// base has a null Arg.
        /// </summary>
        string BaseArg()
        {
            var b = _base.SelectedItem as KyOneC.Base;
            return b != null && b.Arg != null ? b.Arg : "/S\"srv1c\\ticaret\"";
        }

        void Go()
        {
            string exe = Exe();
            string user = _user.Text.Trim();
            // Extra parameters are added only when they are non-blank after trimming, so no
            // trailing space is left behind. Quotes in the base argument and the extra parameters
            // are escaped, so they do not end the outer quoted program argument early.
            string mode = ((_mode.SelectedIndex == 1 ? "DESIGNER" : "ENTERPRISE") + " " + BaseArg() + (_extra.Text.Trim().Length > 0 ? " " + _extra.Text.Trim() : "")).Replace("\"", "\\\"");
            // Example with the fallbacks and user OFFICE\Muhasib: runas /user:OFFICE\Muhasib
            // "\"C:\...\1cv8.exe\" ENTERPRISE /S\"srv1c\ticaret\"". The outer quotes form one
            // program argument, and the escaped inner quotes wrap the exe path.
            string runas = "runas " + (_netonly.Checked ? "/netonly " : "") + "/user:" + user + " \"\\\"" + exe + "\\\" " + mode + "\"";
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("rem === ObleRio: 1C-ni başqa Windows hesabı altında başlat ===");
            sb.AppendLine("rem Hesab: " + user + (_netonly.Checked ? "  (/netonly — yalnız şəbəkə üçün)" : ""));
            sb.AppendLine("rem Parol runas tərəfindən soruşulacaq — bu proqrama parol daxil edilmir.");
            sb.AppendLine();
            sb.AppendLine(runas);
            _out.Text = sb.ToString();
            // Launches only when the box is ticked and screenshot mode is off. Otherwise the
            // preview stays as the only result.
            if (_real.Checked && !Ky.ShotMode)
                try
                {
                    // Same argument text as the preview line without the leading "runas ", so the
                    // command shown is the command started.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("runas.exe", (_netonly.Checked ? "/netonly " : "") + "/user:" + user + " \"\\\"" + exe + "\\\" " + mode + "\"")
                    {
                        UseShellExecute = true
                    });
                    Status = "runas başladıldı — parolu açılan pəncərəyə daxil edin.";
                }
                catch (Exception ex) { Ky.Error(this, ex, "runas başlamadı"); }
            else
                Status = "Əmr hazırdır (önizləmə). Başlatmaq üçün qutunu işarələyin.";
        }

        /// <summary>
        /// Sets the sample state for screenshots. Status is assigned after Go so that it replaces
        /// Go's preview message.
        /// </summary>
        protected override void PrepareShot()
        {
            _user.Text = "OFFICE\\Muhasib";
            _mode.SelectedIndex = 0;
            // Keeps Go from launching anything during a sample run.
            _real.Checked = false;
            Go();
            Status = "NÜMUNƏ · OFFICE\\Muhasib hesabı altında ENTERPRISE · parolu runas soruşur";
        }
    }

    static class Program
    {
        /// <summary>
        /// WinForms and the Clipboard calls require a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Ky.Run(() => new MainForm());
        }
    }
}
