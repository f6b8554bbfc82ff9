/*
 * Drives one Nikon camera through the Nikon SDK wrapper and hands each captured picture to the
 * InfMain form. Init loads up to three md3 modules from the startup folder, each with its own
 * NikonManager. The first device any of them reports becomes _device, and init2 then switches on
 * live view and subscribes the image handler. Each property setter records a list index and, once
 * a camera is attached, writes it to the matching capability. caputre stores the target path, may
 * autofocus, and triggers a shot; the image arrives later through ImageReady, is written to that
 * path, and is passed to main.setCamera with four mode flags.
 */
using DllFile;
using Nikon;
using System;
using System.IO;
using System.Windows.Forms;

namespace initCamera
{
    /// <summary>
    /// Every camera property here is a position in the camera's own choice list for that
    /// capability, not a physical value, so index 3 selects the fourth entry the camera offers.
    /// </summary>
    class CameraAgent
    {
        /// <summary>
        /// This flag and the three below are read only when an image arrives, so their values at
        /// that moment, not at capture time, reach main.setCamera.
        /// </summary>
        public Boolean beingAdjustShutterSpeed;


        public Boolean onlyCapture;
        public Boolean beingAdjustWb;

        //是否是正在测量灰色单元图置
        public Boolean beingMeasureGreyBlock;

        /// <summary>
        /// Owning form; it receives each saved path through setCamera and is told through
        /// setComboBox whenever a device is added.
        /// </summary>
        InfMain main;

        /// <summary>
        /// Starts at index 0 and is not sent to the camera until FocusMode is assigned.
        /// </summary>
        uint focusMode = 0;

        /// <summary>
        /// First device reported by any manager; later devices are not kept. It stays null until a
        /// device is added, so methods that use it without a check fail and, where the failure is
        /// caught, only log it.
        /// </summary>
        public NikonDevice _device;

        /// <summary>
        /// Written by caputre and read by the image handler, so it holds one pending path; calling
        /// caputre again before the image arrives makes that image land under the newer name.
        /// </summary>
        private String saveFileName;

        /// <summary>
        /// Written by whichever DeviceAdded handler ran last, even when that device was not kept as
        /// _device.
        /// </summary>
        public string typeFn;
        private int _wbmode;

        private int _imageSize;
        private int _focusPreferedArea;
        private int _picureControl;
        private int _compressLevel;
        private int _exposureAreaMode;
        private int _focusAreaMode;

        /// <summary>
        /// Starting indices for aperture and shutter speed; like the other fields they stay local
        /// until the property setter runs with a camera attached.
        /// </summary>
        private int _aperture = 10;
        private int _shutterSpeed = 44;
        private int _iso;

        /// <summary>
        /// One manager per md3 module found on disk; a module whose file is missing leaves its
        /// field null.
        /// </summary>
        public NikonManager manager1;
        public NikonManager manager2;
        public NikonManager manager3;

        public bool drawTestImage = false;

        public int rotate = 0;

        public int cutCompressLevel = 80;

        public int backColorDistance = 170;

        public CameraAgent(InfMain main)
        {
            this.main = main;
        }

        /// <summary>
        /// Index into the camera's focus mode list. It is stored, then pushed if a camera is
        /// attached.
        /// </summary>
        public uint FocusMode
        {
            get
            {
                return this.focusMode;
            }
            set
            {
                // This setter has no try/catch, so an SDK failure reaches the caller, with
                // focusMode already holding the new index.
                this.focusMode = value;
                if (this._device != null)
                {
                    NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_FocusMode);
                    choices.Index = (int)this.focusMode;
                    this._device.Set(eNkMAIDCapability.kNkMAIDCapability_FocusMode, choices);
                }
            }
        }

        public int wbMode
        {
            get
            {
                return this._wbmode;
            }
            set
            {
                try
                {
                    // The index is stored before the camera call, so a rejected value still stays
                    // in _wbmode; ImageSize, FocusPreferedArea, PictureControl, CompressLevel and
                    // shutterSpeed use the same order.
                    this._wbmode = value;
                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_WBMode);
                        choices.Index = this._wbmode;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_WBMode, choices);
                    }
                }
                catch (System.Exception ex)
                {
                    // Errors are only logged; the caller sees the assignment as if it had
                    // succeeded.
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
        }

        public int ImageSize
        {
            get
            {
                return this._imageSize;
            }
            set
            {
                try
                {
                    this._imageSize = value;
                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_ImageSize);
                        choices.Index = this._imageSize;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_ImageSize, choices);
                    }
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
        }

        public int FocusPreferedArea
        {
            get
            {
                return this._focusPreferedArea;
            }
            set
            {
                try
                {
                    this._focusPreferedArea = value;
                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_FocusPreferredArea);
                        choices.Index = this._focusPreferedArea;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_FocusPreferredArea, choices);
                    }
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
        }

        public int PictureControl
        {
            get
            {
                return this._picureControl;
            }
            set
            {
                try
                {
                    this._picureControl = value;
                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_PictureControl);
                        choices.Index = this._picureControl;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_PictureControl, choices);
                    }
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
        }

        public int CompressLevel
        {
            get
            {
                return this._compressLevel;
            }
            set
            {
                try
                {
                    this._compressLevel = value;
                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_CompressionLevel);
                        choices.Index = this._compressLevel;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_CompressionLevel, choices);
                    }
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
        }



        public int ExposureAreaMode
        {
            get
            {
                return this._exposureAreaMode;
            }
            set
            {
                try
                {

                    // Here the camera call comes first and the field is set only after it
                    // succeeds, so on an exception _exposureAreaMode keeps its old index;
                    // FocusAreaMode, iso and aperture use this same order. The value goes to the
                    // exposure mode capability.
                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_ExposureMode);
                        choices.Index = value;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_ExposureMode, choices);
                    }

                    this._exposureAreaMode = value;
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
        }




        public int FocusAreaMode
        {
            get
            {
                return this._focusAreaMode;
            }
            set
            {
                try
                {


                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_FocusAreaMode);
                        choices.Index = value;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_FocusAreaMode, choices);
                    }

                    this._focusAreaMode = value;
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
        }


        public int iso
        {
            get
            {
                return this._iso;
            }
            set
            {
                // The finishing log line below is printed whether or not the camera accepted the
                // value.
                Console.WriteLine("begin set iso....");
                try
                {
                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_Sensitivity);
                        choices.Index = value;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_Sensitivity, choices);
                    }
                    this._iso = value;
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }

                Console.WriteLine("finish set iso....");
            }
        }


        public int aperture
        {
            get
            {
                return this._aperture;
            }
            set
            {
                try
                {


                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_Aperture);
                        choices.Index = value;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_Aperture, choices);
                    }

                    this._aperture = value;
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
        }




        public int shutterSpeed
        {
            get
            {
                return this._shutterSpeed;
            }
            set
            {
                try
                {
                    this._shutterSpeed = value;
                    if (this._device != null)
                    {
                        NikonEnum choices = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed);
                        // Reads back through the getter, which returns the value just stored in
                        // _shutterSpeed.
                        choices.Index = this.shutterSpeed;
                        this._device.Set(eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed, choices);
                    }

                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
        }


        /// <summary>
        /// Logs the text, then converts it; "42" gives 42, a null string gives 0 under
        /// Convert.ToInt32, and "abc" or "4.2" throws a FormatException that is logged and then
        /// thrown on to the caller.
        /// </summary>
        public static int ToMyInt32(string str)
        {
            Console.WriteLine("str:" + str);
            try
            {
                return Convert.ToInt32(str);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message + ex.StackTrace);
                throw ex;
            }
        }

        public void Init()
        {
            try
            {
                // Each module path is built from the executable's folder; a missing file skips
                // that manager without a message, so with no module present no device is ever
                // added.
                String md3FilePath = Application.StartupPath + @"\Type0006.md3";
                Console.WriteLine(md3FilePath);
                if (DllFile.DllFile.checkFileExists(md3FilePath))
                {
                    Console.WriteLine("init type0006.md3");
                    this.manager1 = new NikonManager(md3FilePath);
                    manager1.DeviceAdded += new DeviceAddedDelegate(manager_DeviceAdded_0006);
                }

                md3FilePath = Application.StartupPath + @"\Type0014.md3";
                Console.WriteLine(md3FilePath);
                if (DllFile.DllFile.checkFileExists(md3FilePath))
                {

                    Console.WriteLine("init type0014.md3");
                    this.manager2 = new NikonManager(md3FilePath);
                    manager2.DeviceAdded += new DeviceAddedDelegate(manager_DeviceAdded_0014);
                }

                md3FilePath = Application.StartupPath + @"\Type0022.md3";
                Console.WriteLine(md3FilePath);
                if (DllFile.DllFile.checkFileExists(md3FilePath))
                {
                    Console.WriteLine("init type0022.md3");
                    this.manager3 = new NikonManager(md3FilePath);
                    manager3.DeviceAdded += new DeviceAddedDelegate(manager_DeviceAdded_0022);
                }
            }
            catch (Nikon.NikonException e)
            {
                // Only NikonException is caught; the message box asks the user to check that the
                // folder name has no Chinese characters and that the right model was chosen. Other
                // exceptions go to the caller.
                Console.WriteLine("err happened:" + e.Message);
                MessageBox.Show("请确认目录名没有包含中文，并且型号选择正确");

            }
        }

        public void init2()
        {
            // If _device is null or the camera rejects the live view setting, the exception is
            // caught and logged, the image handler is not attached, and "init ok" is still
            // printed.
            try
            {
                // 取景开去（把属性改为1）  

                this._device.Set(eNkMAIDCapability.kNkMAIDCapability_LiveViewStatus, (uint)1);

                // A delegate built from the same method on the same instance compares equal, so
                // this removal cancels an earlier subscription and the add below leaves exactly
                // one.
                _device.ImageReady -= new ImageReadyDelegate(_device_ImageReady_onlyGetRawImg);
                _device.ImageReady += new ImageReadyDelegate(_device_ImageReady_onlyGetRawImg);

                Console.WriteLine("event funciton ready!!!");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message + ex.StackTrace);
            }

            Console.WriteLine("init ok");


        }

        private void _device_ThumbnailReady(NikonDevice sender, NikonThumbnail thumbnail)
        {

        }




        private String genThumbNailFileName(String fileName)
        {
            // Replaces the last four characters, normally an extension, so "D:\p\a.nef" becomes
            // "D:\p\a_nail.jpg"; a name shorter than four characters makes Substring throw.
            return fileName.Substring(0, fileName.Length - 4) + "_nail.jpg";
        }



        public void caputre(String fileName, bool focus = false)
        {

            try
            {
                // Stored before Capture because the image handler writes to whatever path is held
                // here when the image arrives.
                saveFileName = fileName;

                if (focus)
                {
                    //优先
                    NikonEnum focusEnum = this._device.GetEnum(eNkMAIDCapability.kNkMAIDCapability_FocusPreferredArea);
                    // Picks the last entry of the camera's list; with five entries Length is 5 and
                    // Index becomes 4.
                    focusEnum.Index = (int)focusEnum.Length - 1;
                    this._device.Set(eNkMAIDCapability.kNkMAIDCapability_FocusPreferredArea, focusEnum);

                    // Kept in its own try so that a camera rejecting this capability still goes on
                    // to start autofocus.
                    try
                    {    //提前对焦
                        this._device.Set((eNkMAIDCapability)0x81C3, (uint)1);
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine(ex.Message + ex.StackTrace);
                    }

                    this._device.Start(eNkMAIDCapability.kNkMAIDCapability_AutoFocus);
                }

                Console.WriteLine("sometime report  outofFocus ,so  sleep (500)");
                // Fixed half-second wait before every shot, whether or not focusing was requested.
                System.Threading.Thread.Sleep(500);

                Console.WriteLine("begin capture picture::::：" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff"));
                // Returns before the image exists; the file is written later by the ImageReady
                // handler.
                _device.Capture();
            }
            catch (System.Exception ex)
            {
                // Failures, including a null _device, are only logged; no image follows, so
                // main.setCamera is not called for this shot.
                Console.WriteLine(ex.Message + ex.StackTrace);
            }
        }


        private void _device_ImageReady_onlyGetRawImg(NikonDevice sender, NikonImage image)
        {


            Console.WriteLine("_device_ImageReady：" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff"));

            Console.WriteLine(saveFileName);
            Console.WriteLine("begin save file:" + saveFileName);
            // FileMode.Create replaces any existing file at the path. The handler has no
            // try/catch, so an I/O error is thrown back to the code raising the event and main is
            // not notified.
            using (FileStream fs = new FileStream(saveFileName, FileMode.Create, FileAccess.Write))
            {
                fs.Write(image.Buffer, 0, image.Buffer.Length);
                Console.WriteLine("image size:" + fs.Length);

            }
            Console.WriteLine("save file ok：" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff"));

            // Runs only after the using block has closed the stream, so the file is complete on
            // disk when main receives its path.
            main.setCamera(saveFileName, this.onlyCapture, beingAdjustWb, beingMeasureGreyBlock, this.beingAdjustShutterSpeed);
        }



        void _device_CaptureComplete(NikonDevice sender, int data)
        {
            Console.WriteLine("captureComplete");
        }

        void manager_DeviceAdded_0006(NikonManager sender, NikonDevice device)
        {
            Console.WriteLine("found 0006");
            this.typeFn = "0006";
            // Only the first device is kept, whichever module reported it.
            if (this._device == null)
            {
                this._device = device;
            }

            // init2 runs on every added device but always acts on the kept _device, which keeps
            // one ImageReady subscription.
            this.init2();
            this.main.setComboBox();

        }


        void manager_DeviceAdded_0014(NikonManager sender, NikonDevice device)
        {
            Console.WriteLine("found 0014");
            this.typeFn = "0014";
            // Same rule as the other handlers: a device added after one is already held is not
            // used.
            if (this._device == null)
            {
                this._device = device;
            }
            this.init2();

            // Called after init2, so live view has already been requested when the form is told a
            // device was added.
            this.main.setComboBox();
        }


        void manager_DeviceAdded_0022(NikonManager sender, NikonDevice device)
        {
            Console.WriteLine("found 0022");
            this.typeFn = "0022";
            // typeFn is updated before this check, so it names this module even when an earlier
            // device stays in _device.
            if (this._device == null)
            {
                this._device = device;
            }
            this.init2();

            // Runs even if init2 failed and only logged its error.
            this.main.setComboBox();
        }
    }
}
