/*
 * Maps layer data-format strings such as "png" or "gj.gz" to MIME types and HTTP content
 * encodings, builds placeholder tile images, and encodes images through the GDI+ encoders
 * installed on the machine. Most encoding goes through Save. Save turns a format into a MIME type
 * with GetMimeType, finds an encoder with GetImageCodecInfo and throws if none matches.
 * GetDefaultBitmapBytes and ChangeMimeType build or load an image and then hand it to Save.
 */
namespace ZenlaVo.Common.GeoDataServices {
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;

	public class Helper {
		#region "Propiedades / Campos"

		public enum MimeTypes { Gif, Jpeg, Jpg, Png, Kml, Kmz, Wkt, Bin, GZip };

		/// <summary>
		/// Keys are lower-case formats, and several keys share one MIME type. The compressed
		/// variants map to text or JSON types, while their compression is reported separately by
		/// contentEncoding.
		/// </summary>
		private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string> { 
			{"jpeg", "image/jpeg"},
			{"jpg", "image/jpeg"},
			{"png", "image/png"},
			{"gif", "image/gif"},
			{"kml", "application/vnd.google-earth.kml+xml"},
			{"kmz", "application/vnd.google-earth.kmz"},
			{"wkt", "application/vnd.wkt+xml"},
			{"bin", "application/vnd.bin+xml"},
			{"xml", "text/xml"},
			{"json", "application/json"},
			{"txt", "text/plain"},
			{"gz", "text/plain"},
			{"gzip", "text/plain"},
			{"geojson", "application/json"},
			{"gj.gz", "application/json"},
			{"gj.gzip", "application/json"}
		};

		private static readonly Dictionary<string, string> contentEncoding = new Dictionary<string, string> { 
			{"gz", "gzip"},
			{"gzip", "gzip"},
			{"gj.gz", "gzip"},
			{"gj.gzip", "gzip"},
		};

		#endregion

		/// <summary>
		/// Looks the format up with the indexer, so a format missing from the table, for example
		/// "tif", throws KeyNotFoundException.
		/// </summary>
		public static string GetMimeType(LayerCfg layerCfg) {
			return mimeTypes[layerCfg.DataFormat.ToLower()];
		}

		/// <summary>
		/// Returns "" for null or empty input and null for a format not in the table.
		/// </summary>
		public static string GetMimeType(string dataFormat) {
			if (string.IsNullOrEmpty(dataFormat)) {
				return "";
			}
			string ret;
			mimeTypes.TryGetValue(dataFormat.ToLowerInvariant(), out ret);
			return ret;
		}

		public static string GetContentEncoding(LayerCfg layerCfg) {
			return GetContentEncoding(layerCfg.DataFormat);
		}

		/// <summary>
		/// Only the gzip variants have an entry: "gj.gz" gives "gzip" here and "application/json"
		/// from GetMimeType, while "png" gives null.
		/// </summary>
		public static string GetContentEncoding(string dataFormat) {
			if (string.IsNullOrWhiteSpace(dataFormat)) {
				return null;
			}
			string ret;
			contentEncoding.TryGetValue(dataFormat.ToLower(), out ret);
			return ret;
		}

		public static string[] ImageMimeTypes() {
			List<string> mimeTypes = new List<string>();
			foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders()) {
				mimeTypes.Add(encoder.MimeType);
			}
			return mimeTypes.ToArray();
		}

		/// <summary>
		/// dataType is the part after "image/", for example "png" gives "image/png", or a format of
		/// the table above, for example "jpg" gives "image/jpeg". Returns null when no installed
		/// encoder matches.
		/// </summary>
		public static ImageCodecInfo GetImageCodecInfo(string dataType) {
			// A format missing from the table falls back to "image/" plus the input, so "bmp"
			// becomes "image/bmp". An empty input gives "", which matches no encoder.
			string mimeType = GetMimeType(dataType) ?? "image/" + dataType;
			foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders()) {
				if (encoder.MimeType == mimeType) {
					return encoder;
				}
			}
			return null;
		}

		public static Bitmap GetDefaultBitmap(int width, int height, string dataFormat) {
			var bmp = new Bitmap(width, height);
			using (Graphics gfx = Graphics.FromImage(bmp)) {
				int alpha = 255;
				// PNG placeholders are fully transparent white; every other format gets opaque
				// white.
				if (string.Equals(dataFormat, "png", System.StringComparison.CurrentCultureIgnoreCase)) {
					alpha = 0;
				}
				gfx.FillRectangle(new SolidBrush(Color.FromArgb(alpha, Color.White)), 0, 0, width, height);
				gfx.Flush();
			}
			return bmp;
		}

		public static byte[] GetDefaultBitmapBytes(LayerCfg cfg)
		{
			// Raster layers are filled with their configured background colour, and other layers
			// get the fill of GetDefaultBitmap, both as a TileSize square.
			if (cfg is RasterLayerCfg) {
				var layerCfg = cfg as RasterLayerCfg;
				using (var bmp = new Bitmap(cfg.TileSize, cfg.TileSize)) {
				using (var gfx = Graphics.FromImage(bmp)) {
					gfx.Clear(layerCfg.BackgroundColor);

				}
				// The Graphics is disposed before saving, so the fill is finished in the bitmap
				// that Save encodes.
				using (var memstr = new MemoryStream()) {
					Save(memstr, bmp, cfg.DataFormat.ToLowerInvariant());
					return memstr.ToArray();
				}
				}
			} else {
				return GetDefaultBitmapBytes(cfg.TileSize, cfg.TileSize, cfg.DataFormat.ToLowerInvariant());
			}
		}

		const long JpgQuality = 60L;

		public static byte[] GetDefaultBitmapBytes(int width, int height, string dataFormat) {
			using (var bmp = GetDefaultBitmap(width, height, dataFormat))
			using (var memstr = new MemoryStream()) {
				Save(memstr, bmp, dataFormat);
				return memstr.ToArray();
			}
		}

		/// <summary>
		/// Encodes one fully transparent pixel as PNG directly, without Save; the 2 by 2 fill is
		/// clipped to the 1 by 1 bitmap.
		/// </summary>
		public static byte[] GetNullBitmap() {

			using (var bmp = new Bitmap(1, 1)) {
				using (Graphics gfx = Graphics.FromImage(bmp)) {
					gfx.FillRectangle(new SolidBrush(Color.FromArgb(0, 0, 0, 0)), 0, 0, 2, 2);
				}
				using (var memstr = new MemoryStream()) {
					bmp.Save(memstr, ImageFormat.Png);
					return memstr.ToArray();
				}
			}
		}

		public static Bitmap GetNullBmp()
		{
			Bitmap bmp = new Bitmap(1, 1);
			using (Graphics gfx = Graphics.FromImage(bmp)) {
				gfx.FillRectangle(new SolidBrush(Color.FromArgb(0, 0, 0, 0)), 0, 0, 2, 2);
			}
			return bmp;
		}

		/// <summary>
		/// mimeType is a format such as "png" or "jpg", not a full MIME type: "image/png" would be
		/// looked up as "image/image/png" and throw ApplicationException.
		/// </summary>
		public static void Save(Stream s, System.Drawing.Image bmp, string mimeType, long quality = 85L) {
			mimeType = mimeType.ToLowerInvariant();
			ImageCodecInfo imgEnc = GetImageCodecInfo(mimeType);
			if (imgEnc == null) {
				throw new System.ApplicationException(string.Format("Mime Type ({0}) inválido", mimeType));
			}

			using (var enc_params = new EncoderParameters(1)) {
				enc_params.Param[0] = new EncoderParameter(Encoder.Quality, quality);
				bmp.Save(s, imgEnc, enc_params);
				foreach (EncoderParameter enc_param in enc_params.Param) {
					enc_param.Dispose();
				}
			}
		}

		public static byte[] ChangeMimeType(byte[] imgBytes, string newMimeType) {
			byte[] bytes;
			using (var outMemStream = new MemoryStream()) {
				outMemStream.Write(imgBytes, 0, imgBytes.Length);
				// Image.FromStream needs its stream open for the image's lifetime, hence the
				// nested usings.
				using (Image originalImage = Image.FromStream(outMemStream)) {
					using (MemoryStream imageOutMemStream = new MemoryStream())
					{
						// Only the text after the last slash reaches Save, so "image/jpeg" becomes
						// "jpeg" and is re-encoded at quality 100.
						string[] parts = newMimeType.Split(new char[] {'/'});
						string format = parts[parts.Length - 1];
						Save(imageOutMemStream, originalImage, format, 100);
						bytes = imageOutMemStream.ToArray();
					}
				}
			}
			return bytes;
		}
	}
}
