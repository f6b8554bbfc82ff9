// Stand-in for the Nikon SDK's C# wrapper and the camera behind it: no registry serves the
// wrapper, and its .md3 driver modules need Windows and a camera on USB. It holds only the
// members that CameraAgent and FormMain call. A real camera needs the real wrapper instead.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace Nikon
{
    public enum eNkMAIDCapability
    {
        kNkMAIDCapability_FocusMode,
        kNkMAIDCapability_WBMode,
        kNkMAIDCapability_ImageSize,
        kNkMAIDCapability_FocusPreferredArea,
        kNkMAIDCapability_PictureControl,
        kNkMAIDCapability_CompressionLevel,
        kNkMAIDCapability_ExposureMode,
        kNkMAIDCapability_FocusAreaMode,
        kNkMAIDCapability_Sensitivity,
        kNkMAIDCapability_Aperture,
        kNkMAIDCapability_ShutterSpeed,
        kNkMAIDCapability_LiveViewStatus,
        kNkMAIDCapability_AutoFocus
    }

    public delegate void DeviceAddedDelegate(NikonManager sender, NikonDevice device);

    public delegate void ImageReadyDelegate(NikonDevice sender, NikonImage image);

    public class NikonException : Exception
    {
        public NikonException(String message) : base(message)
        {
        }
    }

    public class NikonThumbnail
    {
    }

    public class NikonImage
    {
        public NikonImage(byte[] buffer)
        {
            this.Buffer = buffer;
        }

        public byte[] Buffer { get; private set; }
    }

    public class NikonEnum
    {
        private String[] names;

        public NikonEnum(String[] names, int index)
        {
            this.names = names;
            this.Index = index;
        }

        public int Length
        {
            get
            {
                return this.names.Length;
            }
        }

        public int Index { get; set; }

        public object this[int index]
        {
            get
            {
                return this.names[index];
            }
        }
    }

    /// <summary>
    /// Loads one driver module and reports the camera it finds through DeviceAdded, posted to the
    /// SynchronizationContext current when the manager was made.
    /// </summary>
    public class NikonManager
    {
        public event DeviceAddedDelegate DeviceAdded;

        /// <summary>
        /// This stub always reports one camera, posted once after construction, whether or not a
        /// camera is attached; the real manager reports a device only for a camera it finds through
        /// the module.
        /// </summary>
        public NikonManager(String md3Path)
        {
            if (!File.Exists(md3Path))
            {
                throw new NikonException("module not found: " + md3Path);
            }
            foreach (char c in md3Path)
            {
                if (c > 127)
                {
                    throw new NikonException("the module path holds a non-ASCII character: " + md3Path);
                }
            }

            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            NikonDevice device = new NikonDevice(context);
            context.Post(delegate
            {
                if (this.DeviceAdded != null)
                {
                    this.DeviceAdded(this, device);
                }
            }, null);
        }
    }

    /// <summary>
    /// The camera: for each enum capability the entries it offers and the current index; any
    /// other value set or operation started is kept as given.
    /// </summary>
    public class NikonDevice
    {
        public event ImageReadyDelegate ImageReady;

        private SynchronizationContext context;
        private Dictionary<eNkMAIDCapability, String[]> entries = new Dictionary<eNkMAIDCapability, String[]>();
        private Dictionary<eNkMAIDCapability, int> indexes = new Dictionary<eNkMAIDCapability, int>();
        private Dictionary<eNkMAIDCapability, object> values = new Dictionary<eNkMAIDCapability, object>();

        /// <summary>
        /// The entry lists and starting indexes are fixed here; a real camera reports its own
        /// lists, which depend on its model and settings.
        /// </summary>
        public NikonDevice(SynchronizationContext context)
        {
            this.context = context;
            offer(eNkMAIDCapability.kNkMAIDCapability_FocusMode, 1, "MF|AF-S|AF-C|AF-A");
            offer(eNkMAIDCapability.kNkMAIDCapability_WBMode, 0, "Auto|Incandescent|Fluorescent|Direct sunlight|Flash|Cloudy|Shade|Preset");
            offer(eNkMAIDCapability.kNkMAIDCapability_ImageSize, 0, "6000x4000|4496x3000|2992x2000");
            offer(eNkMAIDCapability.kNkMAIDCapability_FocusPreferredArea, 0, "Center|Top|Bottom|Left|Right");
            offer(eNkMAIDCapability.kNkMAIDCapability_PictureControl, 0, "Standard|Neutral|Vivid|Monochrome|Portrait|Landscape");
            offer(eNkMAIDCapability.kNkMAIDCapability_CompressionLevel, 2, "JPEG Basic|JPEG Normal|JPEG Fine");
            offer(eNkMAIDCapability.kNkMAIDCapability_ExposureMode, 3, "Program|Shutter priority|Aperture priority|Manual");
            offer(eNkMAIDCapability.kNkMAIDCapability_FocusAreaMode, 0, "Single-point|Dynamic-area|Auto-area");
            offer(eNkMAIDCapability.kNkMAIDCapability_Sensitivity, 1, "100|200|400|800|1600|3200|6400");
            offer(eNkMAIDCapability.kNkMAIDCapability_Aperture, 13, "f/1.8|f/2|f/2.2|f/2.5|f/2.8|f/3.2|f/3.5|f/4|f/4.5|f/5|f/5.6|f/6.3|f/7.1|f/8|f/9|f/10|f/11|f/13|f/14|f/16|f/18|f/20|f/22");
            offer(eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed, 36, "30\"|25\"|20\"|15\"|13\"|10\"|8\"|6\"|5\"|4\"|3\"|2.5\"|2\"|1.6\"|1.3\"|1\"|1/1.3|1/1.6|1/2|1/2.5|1/3|1/4|1/5|1/6|1/8|1/10|1/13|1/15|1/20|1/25|1/30|1/40|1/50|1/60|1/80|1/100|1/125|1/160|1/200|1/250|1/320|1/400|1/500|1/640|1/800|1/1000|1/1250|1/1600|1/2000|1/2500|1/3200|1/4000|Bulb");
        }

        private void offer(eNkMAIDCapability capability, int index, String names)
        {
            this.entries[capability] = names.Split('|');
            this.indexes[capability] = index;
        }

        public NikonEnum GetEnum(eNkMAIDCapability capability)
        {
            if (!this.entries.ContainsKey(capability))
            {
                throw new NikonException("the camera has no enum capability " + capability);
            }
            return new NikonEnum(this.entries[capability], this.indexes[capability]);
        }

        /// <summary>
        /// Values other than NikonEnum are only stored here and printed on the next capture,
        /// whereas the real device sends them to the camera.
        /// </summary>
        public void Set(eNkMAIDCapability capability, object value)
        {
            NikonEnum enumValue = value as NikonEnum;
            if (enumValue == null)
            {
                this.values[capability] = value;
                return;
            }
            if (enumValue.Index < 0 || enumValue.Index >= enumValue.Length)
            {
                throw new NikonException("index " + enumValue.Index + " is out of range for " + capability);
            }
            this.indexes[capability] = enumValue.Index;
        }

        /// <summary>
        /// This only records the word started; on the real device Start makes the camera begin the
        /// operation.
        /// </summary>
        public void Start(eNkMAIDCapability capability)
        {
            this.values[capability] = "started";
        }

        /// <summary>
        /// Takes a picture: a JPEG that lists the current settings, delivered through ImageReady.
        /// </summary>
        public void Capture()
        {
            byte[] buffer;
            // This draws the settings instead of taking a photo; the real Capture fires the camera
            // and delivers its picture.
            using (Bitmap bitmap = new Bitmap(480, 400))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 11))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                int y = 10;
                foreach (KeyValuePair<eNkMAIDCapability, String[]> pair in this.entries)
                {
                    graphics.DrawString(name(pair.Key) + ": " + pair.Value[this.indexes[pair.Key]], font, Brushes.Black, 10, y);
                    y += 20;
                }
                foreach (KeyValuePair<eNkMAIDCapability, object> pair in this.values)
                {
                    graphics.DrawString(name(pair.Key) + ": " + pair.Value, font, Brushes.Black, 10, y);
                    y += 20;
                }
                bitmap.Save(stream, ImageFormat.Jpeg);
                buffer = stream.ToArray();
            }

            this.context.Post(delegate
            {
                if (this.ImageReady != null)
                {
                    this.ImageReady(this, new NikonImage(buffer));
                }
            }, null);
        }

        private static String name(eNkMAIDCapability capability)
        {
            return capability.ToString().Replace("kNkMAIDCapability_", "");
        }
    }
}
