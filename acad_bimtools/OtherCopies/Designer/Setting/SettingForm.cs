/*
 * Edits the text and room-label options held in Properties.Settings.Default. The constructor
 * collects installed font names, sizes the window for the screen DPI and sets localized captions.
 * The Load handler fills the combo boxes and check boxes from the saved values. Save writes them
 * back and persists them, and Cancel closes without saving.
 */
using MelroBex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace acad_bimtools.Setting
{
    public partial class SettingForm : Form
    {
        /// <summary>
        /// Names of installed font families, filled by LoadFonts in the constructor and bound to
        /// the font combo box in Load, which needs it filled first.
        /// </summary>
        private List<string> Fonts;

        public SettingForm()
        {
            InitializeComponent();
            LoadFonts();

            float dpiY;
            Graphics graphics = CreateGraphics();
            try
            {
                dpiY = graphics.DpiY;
            }
            finally
            {
                graphics.Dispose();
            }

            // The room group box is hidden, but its check boxes are still loaded and saved.
            this.gbRoom.Visible = false;
            // Height scales with vertical DPI: at 96 dpi it is 220*96/100 = 211 pixels, at 144 dpi
            // 316, the cast dropping fractions.
            this.Height = (int)(220 * dpiY / 100F);

            this.gbCommon.Text = LocalizationManager.GetString("generic");
            this.lblFont.Text = LocalizationManager.GetString("Font");
            this.lblWidthFactor.Text = LocalizationManager.GetString("WidthFactor");

            this.gbRoom.Text = LocalizationManager.GetString("Room2");
            this.lblScale.Text = LocalizationManager.GetString("Scale");

            // These button captions may hold line breaks; group box titles are one line, so breaks
            // become spaces.
            this.gbRoomTag.Text = LocalizationManager.GetString("BtnRoomTag").Replace("\n", " ");
            this.gbRoomTable.Text = LocalizationManager.GetString("BtnRoomTable").Replace("\n", " ");

            this.chbRoomName.Text = LocalizationManager.GetString("VisibleRoomName");
            this.chbRoomArea.Text = LocalizationManager.GetString("VisibleRoomArea");
            this.chbFloor.Text = LocalizationManager.GetString("VisibleFloorCol");
            this.chbWall.Text = LocalizationManager.GetString("VisibleWallCol");
            this.chbCeiling.Text = LocalizationManager.GetString("VisibleCeilingCol");
            this.chbNote.Text = LocalizationManager.GetString("VisibleNoteCol");
            this.btnSave.Text = LocalizationManager.GetString("btn.save");
            this.btnCancel.Text = LocalizationManager.GetString("BtnCancel");
        }

        private void SettingForm_Load(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;

            this.Icon = Properties.Resources.settings;
            this.Text = $"SolveRia Tools | {LocalizationManager.GetString("BtnSettingsLocal")}";

            cbbFonts.DataSource = this.Fonts;
            // A saved font that is not installed makes the lookup yield null.
            cbbFonts.SelectedItem = this.Fonts.Where(x => x == settings.Font).FirstOrDefault();

            string[] Scales = { "1:50", "1:100" };
            cbbScale.DataSource = Scales;
            // Matches by substring of the saved number: Scale 100 gives "100" and selects "1:100",
            // and Scale 50 selects "1:50".
            cbbScale.SelectedItem = Scales.Where(x => x.Contains(settings.Scale.ToString())).FirstOrDefault();

            // WIDTH FACTOR
            double[] Widths = { 1, 0.9, 0.8, 0.7, 0.6 };
            cbbWidthFactor.DataSource = Widths;
            // Exact double comparison; a saved factor not in the list yields 0, which is not one
            // of the entries.
            cbbWidthFactor.SelectedItem = Widths.Where(x => x == settings.WidthFactor).FirstOrDefault();

            // MISTNOSTI
            chbRoomName.Checked = settings.RName;
            chbRoomArea.Checked = settings.RArea;

            chbFloor.Checked = settings.RFloor;
            chbWall.Checked = settings.RWall;
            chbCeiling.Checked = settings.RCeiling;
            chbNote.Checked = settings.RNote;
        }

        private void LoadFonts()
        {
            this.Fonts = new List<string>();

            // The using block disposes the font collection after the names are copied out.
            using (InstalledFontCollection installedFontCollection = new InstalledFontCollection())
            {
                FontFamily[] fontFamilies = installedFontCollection.Families;
                for (int i = 0, c = fontFamilies.Length; i < c; i++)
                {
                    this.Fonts.Add(fontFamilies[i].Name);
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;

            try
            {
                settings.Font = (string)cbbFonts.SelectedItem;

                // The width factor converts with the invariant number format. The scale parses the
                // text after "1:", e.g. "1:50" gives 50, in the current culture.
                settings.WidthFactor = Convert.ToDouble(cbbWidthFactor.SelectedItem, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                settings.Scale = Convert.ToDouble(((string)cbbScale.SelectedItem).Replace("1:", string.Empty));

                settings.RName = chbRoomName.Checked;
                settings.RArea = chbRoomArea.Checked;

                settings.RFloor = chbFloor.Checked;
                settings.RWall = chbWall.Checked;
                settings.RCeiling = chbCeiling.Checked;
                settings.RNote = chbNote.Checked;

                // If an earlier line throws, Save is not reached. Values already assigned remain
                // only in the in-memory settings, and the form stays open with the error shown.
                settings.Save();

                MessageBox.Show(LocalizationManager.GetString("MsgSettingsSaved"), LocalizationManager.GetString("STR_INFO"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LocalizationManager.GetString("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
