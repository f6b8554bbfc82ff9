/*
 * Drives FormMain through its public controls against the NikonDevice that its agent holds. Each
 * test opens a fresh window, then pumps window messages until the camera's lists are filled,
 * because the camera and its pictures arrive as posted events. The tests then check the filled
 * lists, that choices reach the camera, the saved and shown capture, how out-of-range indexes are
 * treated, focus during capture, and a capture asked for before any camera is connected.
 */
using Nikon;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace initCamera
{
    [TestFixture]
    public class FormMainTest
    {
        private FormMain form;
        private String fileName;

        [SetUp]
        public void openWindow()
        {
            this.fileName = Path.Combine(Path.GetTempPath(), "initCamera-test.jpg");
            // The leftover file from an earlier run is removed, so the existence check and the
            // byte reads below see only this test's output.
            File.Delete(this.fileName);
            this.form = new FormMain();
            this.form.Show();
        }

        [TearDown]
        public void closeWindow()
        {
            this.form.Dispose();
        }

        /// <summary>
        /// Runs the window's posted events until done holds, ten seconds at most.
        /// </summary>
        private void pump(Func<Boolean> done)
        {
            // This waits at most ten seconds; at 10 ms per round, that is about 1000 rounds of
            // DoEvents.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                // DoEvents runs the queued messages, which include the events the camera posted to
                // this thread.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // done is checked once more here, so a timeout fails the test instead of returning
            // quietly.
            Assert.IsTrue(done(), "timed out");
        }

        private NikonDevice connect()
        {
            // setComboBox fills every list within a single call, so once the shutter-speed list
            // has items, the other lists are filled as well, apart from any whose GetEnum failed.
            pump(delegate { return this.form.comboBoxes[eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed].Items.Count > 0; });
            return this.form.agent._device;
        }

        [Test]
        public void connectFillsEachListFromTheCamera()
        {
            NikonDevice device = connect();
            Assert.AreEqual("0006", this.form.agent.typeFn);
            foreach (KeyValuePair<eNkMAIDCapability, ComboBox> pair in this.form.comboBoxes)
            {
                NikonEnum e = device.GetEnum(pair.Key);
                Assert.AreEqual(e.Length, pair.Value.Items.Count, pair.Key.ToString());
                Assert.AreEqual(e[e.Length - 1], pair.Value.Items[e.Length - 1], pair.Key.ToString());
                Assert.AreEqual(e.Index, pair.Value.SelectedIndex, pair.Key.ToString());
            }
        }

        [Test]
        public void choosingInTheListsSetsTheCamera()
        {
            NikonDevice device = connect();
            // Setting SelectedIndex fires SelectedIndexChanged just as a user choice would; with
            // the lists NikonDevice offers, these are f/2.5 (was f/8), 1/3 (was 1/125) and AF-C
            // (was AF-S), so each assertion proves a change.
            this.form.comboBoxes[eNkMAIDCapability.kNkMAIDCapability_Aperture].SelectedIndex = 3;
            this.form.comboBoxes[eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed].SelectedIndex = 20;
            this.form.comboBoxes[eNkMAIDCapability.kNkMAIDCapability_FocusMode].SelectedIndex = 2;
            Assert.AreEqual(3, device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_Aperture).Index);
            Assert.AreEqual(20, device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed).Index);
            Assert.AreEqual(2, device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_FocusMode).Index);
        }

        [Test]
        public void captureSavesAndShowsThePictureWithItsFlags()
        {
            connect();
            this.form.fileNameBox.Text = this.fileName;
            this.form.focusBox.Checked = true;
            this.form.beingAdjustWbBox.Checked = true;
            this.form.beingAdjustShutterSpeedBox.Checked = true;
            this.form.captureButton.PerformClick();
            pump(delegate { return this.form.pictureBox.Image != null; });

            byte[] bytes = File.ReadAllBytes(this.fileName);
            // Every JPEG file begins with the start-of-image marker FF D8.
            Assert.AreEqual(new byte[] { 0xFF, 0xD8 }, new byte[] { bytes[0], bytes[1] });
            // onlyCapture was left unchecked, so it must read False, while the two boxes ticked
            // above read True.
            StringAssert.Contains("onlyCapture: False, beingAdjustWb: True, beingMeasureGreyBlock: False, beingAdjustShutterSpeed: True", this.form.statusLabel.Text);
        }

        private void checkRefusedIndex(String property, eNkMAIDCapability capability, Boolean keepsOld)
        {
            PropertyInfo info = typeof(CameraAgent).GetProperty(property);
            object before = info.GetValue(this.form.agent);
            int onCamera = this.form.agent._device.GetEnum(capability).Index;
            // 99 lies outside every list offered, the longest of which has 53 entries. SetValue
            // must return normally, so the refusal cannot escape the property; afterwards the
            // property reads either its old value or 99.
            info.SetValue(this.form.agent, 99);
            Assert.AreEqual(keepsOld ? before : 99, info.GetValue(this.form.agent), property);
            // The camera's own index must be unchanged in both cases.
            Assert.AreEqual(onCamera, this.form.agent._device.GetEnum(capability).Index, property);
        }

        [Test]
        public void refusedIndexKeepsTheOldValueWhereTheCameraIsSetFirst()
        {
            connect();
            checkRefusedIndex("aperture", eNkMAIDCapability.kNkMAIDCapability_Aperture, true);
            checkRefusedIndex("iso", eNkMAIDCapability.kNkMAIDCapability_Sensitivity, true);
            checkRefusedIndex("ExposureAreaMode", eNkMAIDCapability.kNkMAIDCapability_ExposureMode, true);
            checkRefusedIndex("FocusAreaMode", eNkMAIDCapability.kNkMAIDCapability_FocusAreaMode, true);
        }

        [Test]
        public void refusedIndexIsStillStoredWhereTheFieldIsSetFirst()
        {
            connect();
            checkRefusedIndex("shutterSpeed", eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed, false);
            checkRefusedIndex("wbMode", eNkMAIDCapability.kNkMAIDCapability_WBMode, false);
            checkRefusedIndex("ImageSize", eNkMAIDCapability.kNkMAIDCapability_ImageSize, false);
            checkRefusedIndex("FocusPreferedArea", eNkMAIDCapability.kNkMAIDCapability_FocusPreferredArea, false);
            checkRefusedIndex("PictureControl", eNkMAIDCapability.kNkMAIDCapability_PictureControl, false);
            checkRefusedIndex("CompressLevel", eNkMAIDCapability.kNkMAIDCapability_CompressionLevel, false);
        }

        [Test]
        public void captureWithFocusSetsTheLastFocusAreaOnTheCameraOnly()
        {
            NikonDevice device = connect();
            this.form.agent.FocusPreferedArea = 1;
            this.form.agent.caputre(this.fileName, true);
            NikonEnum area = device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_FocusPreferredArea);
            // Five areas are offered, so the camera ends at index 4 while the agent property still
            // reads 1.
            Assert.AreEqual(area.Length - 1, area.Index);
            Assert.AreEqual(1, this.form.agent.FocusPreferedArea);
            // Waiting for the picture lets the posted capture finish before TearDown disposes the
            // form.
            pump(delegate { return this.form.pictureBox.Image != null; });
        }

        [Test]
        public void captureBeforeAnyCameraIsOnlyLogged()
        {
            // No camera is known yet, because no posted events have been pumped.
            this.form.agent.caputre(this.fileName, false);
            connect();
            // One more round of DoEvents gives any work queued by the early call a chance to run
            // before the checks.
            Application.DoEvents();
            Assert.IsFalse(File.Exists(this.fileName));
            Assert.IsNull(this.form.pictureBox.Image);
        }
    }
}
