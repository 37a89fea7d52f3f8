/*
 * Supplies the shared window frame for the tool forms and the About dialog. KyForm builds a white
 * header with logo, title, subtitle and header buttons, a red-and-yellow stripe, a dark status bar
 * with a link, and a padded Body panel that derived forms fill. F1, the logo and a header button
 * all open the About dialog. With a --kyshot= argument, after the form is shown it runs
 * PrepareShotAsync so the derived form can set a sample state. It can optionally open the About
 * dialog, then copies the target window from the screen to a PNG and exits the application.
 * KyAbout arranges the logo, app texts, a separator and fixed descriptive texts in auto-sized
 * tables.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObleRio
{
    public class KyForm : Form
    {
        /// <summary>
        /// Docked Fill. Derived forms put their controls here.
        /// </summary>
        protected readonly Panel Body;
        protected readonly FlowLayoutPanel HeaderButtons;
        private readonly Label _status;
        /// <summary>
        /// Kept so the About dialog can be rebuilt with the same texts from ShowAbout and during a
        /// screenshot run.
        /// </summary>
        private readonly string _title, _subtitle, _aboutText;

        /// <summary>
        /// Field order matches the Win32 left, top, right, bottom layout that DwmGetWindowAttribute
        /// writes into.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int L, T, R, B; }
        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out RECT rect, int size);
        /// <summary>
        /// Assigned by ShowCentered, so a screenshot captures the last form it showed.
        /// </summary>
        protected Form ShotTarget;    // həmin pəncərə çəkiləcək (əks halda əsas ekran)

        public KyForm(string title, string subtitle, string aboutText)
        {
            _title = title;
            _subtitle = subtitle;
            _aboutText = aboutText;
            Text = title + " – ObleRio";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Ky.Back;
            AutoScaleMode = AutoScaleMode.Dpi;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(900, 600);
            Size = new Size(1200, 780);

            // Üstdə: loqo + ad + alt yazı
            var top = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.White };
            var logo = new PictureBox { Image = Ky.Mark, SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(48, 48), Location = new Point(14, 10), Cursor = Cursors.Hand };
            logo.Click += (s, e) => ShowAbout();
            var name = new Label { Text = title, Font = Ky.TitleFont, ForeColor = Ky.Dark,
                AutoSize = true, Location = new Point(70, 9) };
            var sub = new Label { Text = subtitle, Font = Ky.SubFont, ForeColor = Ky.Gray,
                AutoSize = true, Location = new Point(72, 40) };

            HeaderButtons = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false,
                Padding = new Padding(0, 18, 12, 0), BackColor = Color.White };
            HeaderButtons.Controls.Add(Ky.Btn("ObleRio haqqında", false, (s, e) => ShowAbout()));
            // HeaderButtons is docked Right. Logo and labels keep the fixed Locations set above.
            top.Controls.AddRange(new Control[] { HeaderButtons, logo, name, sub });

            // İşarə xətti: 62% qırmızı + 38% sarı
            var stripe = new Panel { Dock = DockStyle.Top, Height = 4 };
            stripe.Paint += (s, e) => {
                // Integer split at 62 percent: a width of 1000 gives red 0 to 620 and yellow 620
                // to 1000.
                int redW = stripe.Width * 62 / 100;
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, redW, 4);
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, redW, 0, stripe.Width - redW, 4);
            };
            // The split depends on width, and a Panel does not repaint its whole area on resize by
            // default, so it is invalidated here.
            stripe.Resize += (s, e) => stripe.Invalidate();

            var bar = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Ky.Dark };
            _status = new Label { Dock = DockStyle.Fill, ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10, 0, 0, 0), Text = "Hazırdır" };
            var site = new LinkLabel { Dock = DockStyle.Right, AutoSize = true,
                TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 6, 10, 0),
                Text = "ObleRio · 1C proqramlaşdırma və təhsil mərkəzi · tools.example",
                LinkColor = Ky.Yellow, ActiveLinkColor = Color.White,
                LinkBehavior = LinkBehavior.HoverUnderline };
            // The link area starts at the text length minus the site name's length, so only the
            // trailing site name is clickable.
            site.LinkArea = new LinkArea(site.Text.Length - "tools.example".Length, "tools.example".Length);
            site.LinkClicked += (s, e) => Ky.OpenUrl("https://tools.example");
            bar.Controls.Add(_status);
            bar.Controls.Add(site);

            Body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12), BackColor = Ky.Back };

            // Body is added first so it is docked last: bar takes the bottom, the header takes the
            // top, the stripe goes under it, and Body fills the remaining space.
            Controls.Add(Body);
            Controls.Add(stripe);
            Controls.Add(top);
            Controls.Add(bar);
            // Lets the form see F1 before the focused child control handles the key.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F1) { ShowAbout(); e.Handled = true; } };

            // Ekran görüntüsü: --kyshot=path.png
            var shot = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith("--kyshot="));
            if (shot != null)
            {
                // The optional --kyabout switch makes the capture show the About dialog instead of
                // the main window.
                bool about = Environment.GetCommandLineArgs().Contains("--kyabout");
                Shown += async (s, e) => {
                    await System.Threading.Tasks.Task.Delay(1500);     // darağlar yüklənsin
                    // Errors in sample preparation are swallowed, so the capture and exit still
                    // happen.
                    try { await PrepareShotAsync(); } catch { }
                    await System.Threading.Tasks.Task.Delay(1500);     // köçürmə/nəticə yüklənsin
                    var target = ShotTarget ?? this;
                    if (about) {
                        // Shown non-modally so the async handler keeps running. ShowDialog would
                        // block until the dialog closed.
                        var ab = new KyAbout(_title, _subtitle, _aboutText) { StartPosition = FormStartPosition.CenterParent };
                        ab.Show(this);
                        target = ab;
                        await System.Threading.Tasks.Task.Delay(800);
                    }
                    target.TopMost = true;                              // ekran görüntüsü qabağa
                    target.Activate();
                    target.Refresh();
                    await System.Threading.Tasks.Task.Delay(600);
                    var rect = target.Bounds;                            // Aero-soldakı boş kölgə çıxarılır
                    RECT r;
                    // A return value of 0 means success, and then the DWM rectangle replaces
                    // Bounds. On failure the plain Bounds are used.
                    if (DwmGetWindowAttribute(target.Handle, 9, out r, Marshal.SizeOf(typeof(RECT))) == 0)
                        rect = Rectangle.FromLTRB(r.L, r.T, r.R, r.B);
                    // CopyFromScreen copies whatever is visible at that location, which is why the
                    // target was made topmost and activated first.
                    using (var shotImg = new Bitmap(rect.Width, rect.Height))
                    {
                        using (var g = Graphics.FromImage(shotImg))
                            g.CopyFromScreen(rect.Location, Point.Empty, rect.Size);
                        // Substring(9) drops the nine-character "--kyshot=" prefix:
                        // "--kyshot=out.png" saves to "out.png".
                        shotImg.Save(shot.Substring(9), System.Drawing.Imaging.ImageFormat.Png);
                    }
                    // A screenshot run ends the application after saving one image.
                    Application.Exit();
                };
            }
        }

        protected virtual void PrepareShot() { }               // nümunə vəziyyəti
        /// <summary>
        /// The default runs PrepareShot synchronously. Forms whose sample state needs awaiting
        /// override this method instead.
        /// </summary>
        protected virtual System.Threading.Tasks.Task PrepareShotAsync() { PrepareShot(); return System.Threading.Tasks.Task.CompletedTask; }
        /// <summary>
        /// Shows f owned by this form, centred on it, and records it as the capture target. For
        /// example, owner Left 100 and Width 1200 with f.Width 400 gives x = 100 + 400 = 500.
        /// </summary>
        protected void ShowCentered(Form f)
        {
            f.StartPosition = FormStartPosition.Manual;
            f.Show(this);
            f.Location = new Point(Left + (Width - f.Width) / 2, Top + (Height - f.Height) / 2);
            ShotTarget = f;
        }

        /// <summary>
        /// Refresh repaints at once, so a new status appears even if the same handler keeps the UI
        /// thread busy afterwards.
        /// </summary>
        public string Status { get { return _status.Text; } set { _status.Text = value; _status.Refresh(); } }
        /// <summary>
        /// Modal, and the dialog is disposed when it closes.
        /// </summary>
        public void ShowAbout() { using (var a = new KyAbout(_title, _subtitle, _aboutText)) a.ShowDialog(this); }
    }

    public class KyAbout : Form
    {
        public KyAbout(string app, string subtitle, string aboutApp)
        {
            Text = "ObleRio haqqında";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(20);

            var col = new TableLayoutPanel { ColumnCount = 1, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = new Point(20, 20) };

            // Yuxarı sətir: loqo solda (200px); yazılar onun yanındadır və eninə sarılır.
            var topRow = new TableLayoutPanel { ColumnCount = 2, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0) };
            var logo = new PictureBox { Image = Ky.Logo, SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(200, 200), Margin = new Padding(0, 0, 16, 0) };
            var textCol = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = new Padding(0) };
            // A MaximumSize height of 0 leaves height unlimited, so each label wraps at width w
            // and grows downward.
            Label L(string t, Font font, Color c, int w, Padding m) => new Label { Text = t, Font = font, ForeColor = c,
                AutoSize = true, MaximumSize = new Size(w, 0), Margin = m };
            textCol.Controls.Add(L(app, Ky.TitleFont, Ky.Dark, 424, new Padding(0, 4, 0, 2)));
            textCol.Controls.Add(L("Versiya " + Ky.Version + " · pulsuz tətbiq", Ky.SubFont, Ky.Gray, 424, new Padding(2, 0, 0, 10)));
            textCol.Controls.Add(L(aboutApp, Ky.UiFont, Ky.Dark, 424, new Padding(2, 0, 0, 0)));
            topRow.Controls.Add(logo, 0, 0);
            topRow.Controls.Add(textCol, 1, 0);
            col.Controls.Add(topRow);

            var sep = new Panel { Size = new Size(640, 3), Margin = new Padding(0, 14, 0, 10) };
            sep.Paint += (s, e) => {
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, sep.Width * 62 / 100, 3);
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, sep.Width * 62 / 100, 0, sep.Width, 3);
            };
            col.Controls.Add(sep);

            col.Controls.Add(L("ObleRio – 1C proqramlaşdırma və təhsil mərkəzi", Ky.UiBold, Ky.Red, 640, new Padding(0, 0, 0, 6)));
            col.Controls.Add(L("ObleRio Bakıda fəaliyyət göstərən komandadır: 1C proqramlaşdırma, sistem inteqrasiyası, n8n əsaslı biznes avtomatlaşdırması və 1C təlimləri (fərdi və korporativ kurslar) üzrə xidmət göstərir.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            col.Controls.Add(L("tools.example saytında pulsuz 1C emalları, onlayn alətlər (əmək haqqı, kredit, ƏDV kalkulyatorları, QR Studio), 1C xətaları kataloqu, kurs proqramı və məqalələr var. Bu tətbiq ObleRio tərəfindən pulsuz paylanır.", Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            col.Controls.Add(L("Sayt: tools.example   ·   Telefon: +994 00 000 00 00", Ky.UiFont, Ky.Gray, 640, new Padding(0, 0, 0, 12)));

            // RightToLeft places the first-added Close button at the right edge, with the site
            // button to its left.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Size = new Size(640, 40), Margin = new Padding(0) };
            var close = Ky.Btn("Bağla", false, (s, e) => Close());
            var site = Ky.Btn("tools.example saytına keç", true, (s, e) => Ky.OpenUrl("https://tools.example"));
            buttons.Controls.Add(close);
            buttons.Controls.Add(site);
            col.Controls.Add(buttons);

            // Both Enter and Esc close the dialog.
            AcceptButton = close;
            CancelButton = close;
            Controls.Add(col);
        }
    }
}
