/*
 * Holds the shared look and start-up of the ObleRio tools: fixed colors, fonts and image slots as
 * static read-only fields, a factory for styled flat buttons, helpers that open a URL through the
 * shell and show an exception in an error box, and Run, which prepares WinForms before starting
 * the message loop on a form. ShotMode is the one writable field; it is set from the process
 * arguments at type load, and the tests set and reset it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObleRio
{
    // ObleRio alətlərinin ortaq rəngləri, şriftləri, düymələri və başlanğıcı
    public static class Ky
    {
        public static readonly Color Back = Color.FromArgb(244, 245, 247);
        public static readonly Color Dark = Color.FromArgb(33, 37, 41);
        public static readonly Color Gray = Color.FromArgb(108, 117, 125);
        public static readonly Color Red = Color.FromArgb(200, 16, 46);
        public static readonly Color Yellow = Color.FromArgb(255, 193, 7);

        public static readonly Font UiFont = new Font("Segoe UI", 10f);
        public static readonly Font UiBold = new Font(UiFont, FontStyle.Bold);
        public static readonly Font TitleFont = new Font("Segoe UI", 18f, FontStyle.Bold);
        public static readonly Font SubFont = new Font("Segoe UI", 10f, FontStyle.Italic);
        public static readonly Font Mono = new Font(FontFamily.GenericMonospace, 10f);

        // Şəkillər hələ yoxdur: boş yer tutucular
        public static readonly Image Mark = new Bitmap(48, 48);
        public static readonly Image Logo = new Bitmap(200, 200);
        public static readonly Icon AppIcon = Icon.FromHandle(new Bitmap(32, 32).GetHicon());

        /// <summary>
        /// Read once from the assembly that holds Ky, in the dotted form of Version.ToString.
        /// </summary>
        public static readonly string Version = typeof(Ky).Assembly.GetName().Version.ToString();

        // --kyshot=... ilə başladılıbsa, heç nə real işə salınmır
        public static bool ShotMode = Environment.GetCommandLineArgs().Any(a => a.StartsWith("--kyshot="));

        /// <summary>
        /// Primary buttons are filled red with white text and a red border, others are white with
        /// dark text and a gray border, so one call gives either style. AutoSize with padding lets
        /// the text set the width, and the right margin spaces buttons placed in a row.
        /// </summary>
        public static Button Btn(string text, bool primary, EventHandler onClick)
        {
            var b = new Button { Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand,
                Padding = new Padding(8, 2, 8, 2), Margin = new Padding(0, 0, 8, 0),
                BackColor = primary ? Red : Color.White, ForeColor = primary ? Color.White : Dark };
            b.FlatAppearance.BorderColor = primary ? Red : Gray;
            b.Click += onClick;
            return b;
        }

        /// <summary>
        /// UseShellExecute is set so the URL goes to the shell's default handler instead of being
        /// started as an executable.
        /// </summary>
        public static void OpenUrl(string url) { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }

        public static void Error(IWin32Window owner, Exception ex, string title)
        {
            MessageBox.Show(owner, ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Both Application settings must be made before the first window is created, which is why
        /// the form comes from a factory that is called only after them.
        /// </summary>
        public static void Run(Func<Form> makeForm)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(makeForm());
        }
    }
}
