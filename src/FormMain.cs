/*
 * Builds the main window in code: a left column of labelled lists, one per camera capability, then
 * a file name box, five flag checkboxes and a Capture button, with the picture and a status line
 * on the right. Each list passes the chosen index to the matching CameraAgent property as soon as
 * the selection changes. The agent is given the form, which implements InfMain: setComboBox
 * refills the lists from the camera, and setCamera shows a saved file together with the four
 * capture flags. Capture copies the checkbox states into the agent before asking it to take the
 * picture.
 */
using Nikon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace initCamera
{
    class FormMain : Form, InfMain
    {
        public CameraAgent agent;

        /// <summary>
        /// One list per camera setting, filled by setComboBox from the capability it is tied to.
        /// </summary>
        public Dictionary<eNkMAIDCapability, ComboBox> comboBoxes = new Dictionary<eNkMAIDCapability, ComboBox>();

        public TextBox fileNameBox;
        public CheckBox focusBox;
        public CheckBox onlyCaptureBox;
        public CheckBox beingAdjustWbBox;
        public CheckBox beingMeasureGreyBlockBox;
        public CheckBox beingAdjustShutterSpeedBox;
        public Button captureButton;
        public PictureBox pictureBox;
        public Label statusLabel;

        /// <summary>
        /// Y position of the next control in the left column: each list row adds 30, the text box
        /// 30 and each checkbox 25. With the eleven lists, the text box lands at 340, the
        /// checkboxes at 370 to 470 and the button at 495, ending at 523 within the 560-high client
        /// area.
        /// </summary>
        private int top = 10;

        public FormMain()
        {
            this.Text = "initCamera";
            this.ClientSize = new Size(860, 560);
            this.agent = new CameraAgent(this);

            // Each delegate writes the chosen index into one agent property; FocusMode is given it
            // cast to uint.
            addComboBox("FocusMode", eNkMAIDCapability.kNkMAIDCapability_FocusMode, delegate (int index) { this.agent.FocusMode = (uint)index; });
            addComboBox("wbMode", eNkMAIDCapability.kNkMAIDCapability_WBMode, delegate (int index) { this.agent.wbMode = index; });
            addComboBox("ImageSize", eNkMAIDCapability.kNkMAIDCapability_ImageSize, delegate (int index) { this.agent.ImageSize = index; });
            addComboBox("FocusPreferedArea", eNkMAIDCapability.kNkMAIDCapability_FocusPreferredArea, delegate (int index) { this.agent.FocusPreferedArea = index; });
            addComboBox("PictureControl", eNkMAIDCapability.kNkMAIDCapability_PictureControl, delegate (int index) { this.agent.PictureControl = index; });
            addComboBox("CompressLevel", eNkMAIDCapability.kNkMAIDCapability_CompressionLevel, delegate (int index) { this.agent.CompressLevel = index; });
            addComboBox("ExposureAreaMode", eNkMAIDCapability.kNkMAIDCapability_ExposureMode, delegate (int index) { this.agent.ExposureAreaMode = index; });
            addComboBox("FocusAreaMode", eNkMAIDCapability.kNkMAIDCapability_FocusAreaMode, delegate (int index) { this.agent.FocusAreaMode = index; });
            addComboBox("iso", eNkMAIDCapability.kNkMAIDCapability_Sensitivity, delegate (int index) { this.agent.iso = index; });
            addComboBox("aperture", eNkMAIDCapability.kNkMAIDCapability_Aperture, delegate (int index) { this.agent.aperture = index; });
            addComboBox("shutterSpeed", eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed, delegate (int index) { this.agent.shutterSpeed = index; });

            this.fileNameBox = new TextBox();
            this.fileNameBox.Text = Path.Combine(Application.StartupPath, "capture.jpg");
            this.fileNameBox.SetBounds(10, this.top, 340, 23);
            this.Controls.Add(this.fileNameBox);
            this.top += 30;

            this.focusBox = addCheckBox("focus");
            this.onlyCaptureBox = addCheckBox("onlyCapture");
            this.beingAdjustWbBox = addCheckBox("beingAdjustWb");
            this.beingMeasureGreyBlockBox = addCheckBox("beingMeasureGreyBlock");
            this.beingAdjustShutterSpeedBox = addCheckBox("beingAdjustShutterSpeed");

            this.captureButton = new Button();
            this.captureButton.Text = "Capture";
            this.captureButton.SetBounds(10, this.top, 100, 28);
            this.captureButton.Click += new EventHandler(captureButton_Click);
            this.Controls.Add(this.captureButton);

            this.pictureBox = new PictureBox();
            this.pictureBox.SetBounds(370, 10, 480, 400);
            this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.pictureBox);

            this.statusLabel = new Label();
            this.statusLabel.SetBounds(370, 420, 480, 120);
            this.Controls.Add(this.statusLabel);

            // Init comes last, so every list and control already exists by the time the agent can
            // call back into setComboBox or setCamera.
            this.agent.Init();
        }

        private void addComboBox(String name, eNkMAIDCapability capability, Action<int> assign)
        {
            Label label = new Label();
            label.Text = name;
            label.SetBounds(10, this.top + 3, 130, 20);
            this.Controls.Add(label);

            ComboBox comboBox = new ComboBox();
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox.SetBounds(150, this.top, 200, 23);
            // This fires for the user's choices and also when setComboBox sets SelectedIndex, so
            // filling a list also sends the camera's current index back to the agent property.
            comboBox.SelectedIndexChanged += delegate
            {
                // -1 means no selection, as in an empty or cleared list, and is not passed on as
                // an index.
                if (comboBox.SelectedIndex >= 0)
                {
                    assign(comboBox.SelectedIndex);
                }
            };
            this.Controls.Add(comboBox);
            // A repeated capability would replace the earlier entry here while its control stays
            // on the form; the constructor uses each capability once.
            this.comboBoxes[capability] = comboBox;
            this.top += 30;
        }

        private CheckBox addCheckBox(String text)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.Text = text;
            checkBox.SetBounds(10, this.top, 340, 22);
            this.Controls.Add(checkBox);
            this.top += 25;
            return checkBox;
        }

        private void captureButton_Click(object sender, EventArgs e)
        {
            // The four flags reach the agent as fields set before caputre, which itself takes only
            // the file name and the focus flag.
            this.agent.onlyCapture = this.onlyCaptureBox.Checked;
            this.agent.beingAdjustWb = this.beingAdjustWbBox.Checked;
            this.agent.beingMeasureGreyBlock = this.beingMeasureGreyBlockBox.Checked;
            this.agent.beingAdjustShutterSpeed = this.beingAdjustShutterSpeedBox.Checked;
            this.agent.caputre(this.fileNameBox.Text, this.focusBox.Checked);
        }

        /// <summary>
        /// Called once a camera is kept: fills each list with the camera's entries and selects the
        /// current one.
        /// </summary>
        public void setComboBox()
        {
            foreach (KeyValuePair<eNkMAIDCapability, ComboBox> pair in this.comboBoxes)
            {
                try
                {
                    // GetEnum runs before Clear, so a capability the camera refuses leaves its
                    // list as it was, and the loop moves on to the next one.
                    NikonEnum e = this.agent._device.GetEnum(pair.Key);
                    pair.Value.Items.Clear();
                    for (int i = 0; i < e.Length; i++)
                    {
                        // Entries are added as objects, so the list shows their ToString text.
                        pair.Value.Items.Add(e[i]);
                    }
                    // -1 leaves the list unselected; any other value must lie within the entries
                    // just added, or ComboBox throws ArgumentOutOfRangeException.
                    pair.Value.SelectedIndex = e.Index;
                }
                catch (NikonException ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
            // If typeFn is 0006, the title ends in "camera found by Type0006.md3", with no space
            // before the number.
            this.Text = "initCamera - camera found by Type" + this.agent.typeFn + ".md3";
        }

        /// <summary>
        /// Called once a picture is saved: shows it without keeping the file open.
        /// </summary>
        public void setCamera(String fileName, Boolean onlyCapture, Boolean beingAdjustWb, Boolean beingMeasureGreyBlock, Boolean beingAdjustShutterSpeed)
        {
            // The old image is disposed only after the new one is assigned, so the PictureBox
            // never holds a disposed image.
            Image old = this.pictureBox.Image;
            // The MemoryStream stays open because GDI+ needs the stream for the whole life of the
            // image; the file itself is read in full and released at once.
            this.pictureBox.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName)));
            if (old != null)
            {
                old.Dispose();
            }
            // Booleans print as True or False, for example "onlyCapture: False, beingAdjustWb:
            // True".
            this.statusLabel.Text = "saved " + fileName + ", onlyCapture: " + onlyCapture + ", beingAdjustWb: " + beingAdjustWb
                + ", beingMeasureGreyBlock: " + beingMeasureGreyBlock + ", beingAdjustShutterSpeed: " + beingAdjustShutterSpeed;
        }
    }
}
