/*
 * Keeps display colours for serialization as strings and exposes each one as a Color with a
 * SolidBrush and a Pen created on demand. A colour getter parses its string the first time it is
 * read, while the cached Color still equals Color.Empty, and passes its own default to ToColour. A
 * setter stores the Color, rewrites the string through ToHexString and drops the cached brush and
 * pen so the next read rebuilds them. Clear assigns defaults through the setters, and Verify
 * reassigns five colours with full alpha. ForeColourRemote has no brush or pen.
 */
using System.Drawing;
using System.Runtime.Serialization;

namespace PelreLia.App.Config
{
    [DataContract]
    internal sealed class ColourSettings : ISettings
    {
        /// <summary>
        /// Only these string fields and the two bool properties are data members. A serializer that
        /// skips field initializers leaves the Color fields at default(Color), which equals
        /// Color.Empty, so the lazy parse in each getter still runs after loading.
        /// </summary>
        [DataMember(Name = "foreColour", Order = 0)]
        private string strForeColour;
        private Color foreColour = Color.Empty;
        private SolidBrush foreBrush;
        private Pen forePen;

        [DataMember(Name = "cueColour", Order = 1)]
        private string strCueColour;
        private Color cueColour = Color.Empty;
        private SolidBrush cueBrush;
        private Pen cuePen;

        [DataMember(Name = "backColour", Order = 2)]
        private string strBackColour;
        private Color backColour = Color.Empty;
        private SolidBrush backBrush;
        private Pen backPen;

        [DataMember(Name = "focusColour", Order = 3)]
        private string strFocusColour;
        private Color focusColour = Color.Empty;
        private SolidBrush focusBrush;
        private Pen focusPen;

        [DataMember(Name = "foreColourRemote", Order = 4)]
        private string strForeColourRemote;
        private Color foreColourRemote = Color.Empty;

        [DataMember(Name = "overlayForeColour", Order = 5)]
        private string strOverlayForeColour;
        private Color overlayForeColour = Color.Empty;
        private SolidBrush overlayForeBrush;
        private Pen overlayForePen;

        [DataMember(Name = "overlayBackColour", Order = 6)]
        private string strOverlayBackColour;
        private Color overlayBackColour = Color.Empty;
        private SolidBrush overlayBackBrush;
        private Pen overlayBackPen;

        public Color ForeColour
        {
            // Color.Empty marks "not yet parsed": on the first read the string is parsed with Red
            // as the default argument and the result is cached, and later reads return the cache.
            get { return (foreColour == Color.Empty) ? (foreColour = strForeColour.ToColour(Color.Red)) : foreColour; }
            set
            {
                foreColour = value;
                // The string is kept in step with the Color so the next save writes the new value,
                // and nulling the brush and pen makes their getters rebuild them with this colour.
                strForeColour = value.ToHexString();
                foreBrush = null;
                forePen = null;
            }
        }

        public SolidBrush ForeBrush
        {
            // Created on the first read and reused until the ForeColour setter clears it. The
            // getter goes through ForeColour, so it may parse the stored string.
            get { return foreBrush ?? (foreBrush = new SolidBrush(ForeColour)); }
        }

        public Pen ForePen
        {
            get { return forePen ?? (forePen = new Pen(ForeColour)); }
        }

        public Color CueColour
        {
            get { return (cueColour == Color.Empty) ? (cueColour = strCueColour.ToColour(Color.Yellow)) : cueColour; }
            set
            {
                cueColour = value;
                strCueColour = value.ToHexString();
                cueBrush = null;
                cuePen = null;
            }
        }

        public SolidBrush CueBrush
        {
            get { return cueBrush ?? (cueBrush = new SolidBrush(CueColour)); }
        }

        public Pen CuePen
        {
            get { return cuePen ?? (cuePen = new Pen(CueColour)); }
        }

        public Color BackColour
        {
            get { return (backColour == Color.Empty) ? (backColour = strBackColour.ToColour(Color.Black)) : backColour; }
            set
            {
                backColour = value;
                strBackColour = value.ToHexString();
                backBrush = null;
                backPen = null;
            }
        }

        public SolidBrush BackBrush
        {
            get { return backBrush ?? (backBrush = new SolidBrush(BackColour)); }
        }

        public Pen BackPen
        {
            get { return backPen ?? (backPen = new Pen(BackColour)); }
        }

        public Color FocusColour
        {
            get { return (focusColour == Color.Empty) ? (focusColour = strFocusColour.ToColour(Color.White)) : focusColour; }
            set
            {
                focusColour = value;
                strFocusColour = value.ToHexString();
                focusBrush = null;
                focusPen = null;
            }
        }

        public SolidBrush FocusBrush
        {
            get { return focusBrush ?? (focusBrush = new SolidBrush(FocusColour)); }
        }

        public Pen FocusPen
        {
            get { return focusPen ?? (focusPen = new Pen(FocusColour)); }
        }

        public Color ForeColourRemote
        {
            // The default here is Color.Empty, so if parsing yields Empty the cache stays Empty
            // and the string is parsed again on every read. This colour has no brush or pen to
            // drop in its setter.
            get { return (foreColourRemote == Color.Empty) ? (foreColourRemote = strForeColourRemote.ToColour(Color.Empty)) : foreColourRemote; }
            set
            {
                foreColourRemote = value;
                strForeColourRemote = value.ToHexString();
            }
        }

        public Color OverlayForeColour
        {
            get { return (overlayForeColour == Color.Empty) ? (overlayForeColour = strOverlayForeColour.ToColour(Color.White)) : overlayForeColour; }
            set
            {
                overlayForeColour = value;
                strOverlayForeColour = value.ToHexString();
                overlayForeBrush = null;
                overlayForePen = null;
            }
        }

        public SolidBrush OverlayForeBrush
        {
            get { return overlayForeBrush ?? (overlayForeBrush = new SolidBrush(OverlayForeColour)); }
        }

        public Pen OverlayForePen
        {
            get { return overlayForePen ?? (overlayForePen = new Pen(OverlayForeColour)); }
        }

        public Color OverlayBackColour
        {
            get { return (overlayBackColour == Color.Empty) ? (overlayBackColour = strOverlayBackColour.ToColour(Color.Black)) : overlayBackColour; }
            set
            {
                overlayBackColour = value;
                strOverlayBackColour = value.ToHexString();
                overlayBackBrush = null;
                overlayBackPen = null;
            }
        }

        public SolidBrush OverlayBackBrush
        {
            get { return overlayBackBrush ?? (overlayBackBrush = new SolidBrush(OverlayBackColour)); }
        }

        public Pen OverlayBackPen
        {
            get { return overlayBackPen ?? (overlayBackPen = new Pen(OverlayBackColour)); }
        }

        /// <summary>
        /// Stored directly as data members and read as-is, with no lazy parsing.
        /// </summary>
        [DataMember(Name = "useForeColourRemote", Order = 7)]
        public bool UseForeColourRemote { get; set; }

        [DataMember(Name = "useCueColourForTime", Order = 8)]
        public bool UseCueColourForTime { get; set; }

        /// <summary>
        /// Every assignment goes through a setter, so the strings are rewritten and the cached
        /// brushes and pens are dropped. ForeColourRemote is reset to Red here, although its
        /// getter's default is Color.Empty.
        /// </summary>
        public void Clear()
        {
            ForeColour = Color.Red;
            CueColour = Color.Yellow;
            BackColour = Color.Black;
            FocusColour = Color.White;
            ForeColourRemote = Color.Red;
            OverlayForeColour = Color.White;
            OverlayBackColour = Color.Black;
            UseForeColourRemote = false;
            UseCueColourForTime = false;
        }

        /// <summary>
        /// Does nothing for any version.
        /// </summary>
        public void Upgrade(int version)
        {
        }

        /// <summary>
        /// Each line reads the colour, parsing it if needed, passes it through WithAlpha(255) and
        /// writes it back through the setter, which also drops its brush and pen. The two overlay
        /// colours are not reassigned here.
        /// </summary>
        public void Verify()
        {
            ForeColour = ForeColour.WithAlpha(255);
            CueColour = CueColour.WithAlpha(255);
            BackColour = BackColour.WithAlpha(255);
            FocusColour = FocusColour.WithAlpha(255);
            ForeColourRemote = ForeColourRemote.WithAlpha(255);
        }
    }
}
