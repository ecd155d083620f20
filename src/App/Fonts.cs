using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using PelreLia.Properties;
using PelreLia.Util;

namespace PelreLia.App
{
	internal static class Fonts
	{
		/// <summary>
		/// The first entry is the fallback for unknown ids; Name is the text ToString returns.
		/// </summary>
		private static readonly Info[] TIME_FONTS = {
			new Info("Digital", "FontDigital", "Digital", "8"),
			new Info("PixelLcd", "FontPixelLcd", "Pixel LCD", "8"),
			new Info("Square", "FontSquare", "Square", "8"),
			new Info("LedBoard", "FontLedBoard", "LED Board", "@"),
			new Info("LedDisplay", "FontLedDisplay", "LED Display", "@"),
			new Info("Cube5", "FontCube5", "Cube 5", "@"),
			new Info("UavOsdSans", "FontUavOsdSans", "UAV OSD", "")
		};

		public static FontFamily Digital => CreateFromResource(nameof(Resources.FontDigital));

		public static FontFamily PixelLcd => CreateFromResource(nameof(Resources.FontPixelLcd));

		public static FontFamily LedBoard => CreateFromResource(nameof(Resources.FontLedBoard));

		public static FontFamily LedDisplay => CreateFromResource(nameof(Resources.FontLedDisplay));

		public static FontFamily Cube5 => CreateFromResource(nameof(Resources.FontCube5));

		public static FontFamily Square => CreateFromResource(nameof(Resources.FontSquare));

		public static FontFamily UavOsdSans => CreateFromResource(nameof(Resources.FontUavOsdSans));

		public static FontFamily FontAwesome => CreateFromResource(nameof(Resources.FontFontAwesome));

		public static FontFamily LatoHeavy => CreateFromResource(nameof(Resources.FontLatoHeavy));

		private static readonly PrivateFontCollection internalFonts = new PrivateFontCollection();
		private static readonly IDictionary<string, FontFamily> fonts = new Dictionary<string, FontFamily>();
		private static readonly ISet<string> allocatedFontNames = new HashSet<string>();

		public static Info[] TimeFonts => TIME_FONTS;

		public static FontFamily GetTimeFont(string id) => GetTimeFontInfo(id).FontFamily;

		/// <summary>
		/// An unknown or null id falls back to the first entry, Digital.
		/// </summary>
		public static Info GetTimeFontInfo(string id) => TimeFonts.FirstOrDefault(info => info.Id == id) ?? TIME_FONTS[0];


		private static FontFamily CreateFromResource(string resourceName)
		{
			// Results are cached per resource name, so each resource is added to the collection
			// once and later calls return the same FontFamily.
			if (!fonts.ContainsKey(resourceName)) {
				var fontObj = Resources.ResourceManager.GetObject(resourceName, Resources.Culture);
				if (fontObj == null) {
					Logger.Error("FONTS: Non-existent font resource {0}", resourceName);
					// A missing resource is cached as null so the lookup and error are not
					// repeated.
					fonts[resourceName] = null;
				} else {
					// If we don't pin the array, the garbage collector may move the contents around. We
					// risk the function reading unallocated memory as a result.
					// (http://stackoverflow.com/questions/8661277/addmemoryfont-vs-addfontmemresourceex#comment-15456124)
					var fontData = (byte[]) fontObj;
					var pinnedArray = GCHandle.Alloc(fontData, GCHandleType.Pinned);
					var added = false;
					try {
						var pointer = Marshal.UnsafeAddrOfPinnedArrayElement(fontData, 0);
						internalFonts.AddMemoryFont(pointer, fontData.Length); // Aargh... can't specify name
						added = true;

						// Note that the original font manifest's Family.Name property returns the
						// wrong name because the private font collection doesn't know anything
						// about the original manifest. Need to do a stupid shallow-copy wrapping
						// so that GDI is aware that the font name should be unique (otherwise we
						// just get a singleton according to the manifest's own name) :(
						foreach (var family in internalFonts.Families) {
							if (allocatedFontNames.Contains(family.Name)) continue;

							allocatedFontNames.Add(family.Name);
							return fonts[resourceName] = FontconfigFamily(family, fontData) ?? family;
						}

						throw new System.Exception("Could not allocate duplicate font family for resource: " + resourceName);
					} catch (System.Exception ex) {
						Logger.Error("FONTS: Error loading font", ex);
						fonts[resourceName] = null;
					} finally {
						// Once added to the collection the array must stay pinned while the font is
						// in use; it is only unpinned if it was never added.
						if (!added) pinnedArray.Free();
					}
				}
			}

			return fonts[resourceName];
		}

		[DllImport("libfontconfig.so.1")]
		private static extern bool FcConfigAppFontAddFile(IntPtr config, string file);

		/// <summary>
		/// Mono's libgdiplus draws the families of a PrivateFontCollection as empty boxes but draws
		/// the fonts fontconfig knows, so there the font is also written to a file that fontconfig
		/// is given, and the family is taken by name. Null on .NET Framework.
		/// </summary>
		private static FontFamily FontconfigFamily(FontFamily family, byte[] fontData)
		{
			if (Type.GetType("Mono.Runtime") == null) return null;
			var file = Path.Combine(Path.GetTempPath(), "PelreLia-" + family.Name + ".ttf");
			try {
				// Another instance may be writing the same file: then that one is used.
				if (!File.Exists(file) || new FileInfo(file).Length != fontData.Length) File.WriteAllBytes(file, fontData);
			} catch (IOException) {
			}
			return FcConfigAppFontAddFile(IntPtr.Zero, file) ? new FontFamily(family.Name) : null;
		}

		public static Font CreateFromResource(string resourceName, float emSize, FontStyle style, GraphicsUnit unit)
		{
			var fontFamily = CreateFromResource(resourceName);
			// Each call makes a new Font, which the caller must dispose.
			return new Font(fontFamily, emSize, style, unit);
		}

		internal class Info
		{
			public string Id { get; }
			public string ResourceId { get; }
			public string Name { get; }
			/// <summary>
			/// Goes through the cache, so repeated access loads the resource only once.
			/// </summary>
			public FontFamily FontFamily => CreateFromResource(ResourceId);
			public string Segments { get; }

			public Info(string id, string resourceId, string name, string segments = "")
			{
				Id = id;
				ResourceId = resourceId;
				Name = name;
				Segments = segments;
			}

			public override string ToString() => Name;
		}
	}
}
