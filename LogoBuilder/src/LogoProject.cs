/*
 * Turns a packed logo file into a project folder and back again. CreateProject reads a 512-byte
 * header and an offset table, then zlib-decompresses each block. Each block whose decompressed
 * length matches a known size becomes a PNG; every other block becomes a raw .dat file, and
 * BlockList (saved as project.txt) records them in file order. PackProject re-encodes and
 * compresses every listed block and rebuilds the header and offset table. All state is static
 * (header, ProjectPath, BlockList, the size tables), and Init must run first because it sets the
 * resource manager and dialog owner and loads the size tables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Resources;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Reflection.Emit;
using Ionic.Zip;
using Tips;

namespace LogoBuilder
{
	/// <summary>
	/// Dimensions plus bytes per pixel (2 or 4) of a raw pixel buffer.
	/// </summary>
	public struct LogoSize
	{
		/// <summary>
		/// A 0x0 size with depth 2; it is passed to the size dialog when no size is known yet.
		/// </summary>
		public static readonly LogoSize Empty = new LogoSize(0, 0, 2);

		public int Width { get; set; }
		public int Height { get; set; }

		int colorDepth;
		/// <summary>
		/// Any value other than 2 or 4 is coerced to 2, so 3 or 0 both become 2, and StreamToImage
		/// never sees another depth.
		/// </summary>
		public int ColorDepth
		{
			get { return colorDepth; }
			set {
				colorDepth = value;
				if (colorDepth != 4 && colorDepth != 2) colorDepth = 2;
			}
		}

		/// <summary>
		/// Chaining to this() zero-initialises the struct so its auto-properties can be assigned
		/// inside the constructor.
		/// </summary>
		public LogoSize(int width, int height, int colorDepth) : this()
		{
			Width = width;
			Height = height;
			ColorDepth = colorDepth;
		}

		public System.Drawing.Size Size
		{
			get { return new Size(Width, Height); }
		}

		/// <summary>
		/// Equals the byte length of a raw buffer of this size, e.g. 720x1280x2 gives 1,843,200;
		/// sizesDict is keyed by it so a decompressed block length can be matched to dimensions.
		/// </summary>
		public int Key
		{
			get { return Width * Height * ColorDepth; }
		}

		/// <summary>
		/// Depth is not checked, so 0x0x4 is also empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return Width == 0 && Height == 0; }
		}

		public int Area
		{
			get { return Width * Height; }
		}

		/// <summary>
		/// Division is in double, so a zero Height yields Infinity (or NaN for 0x0) rather than an
		/// exception.
		/// </summary>
		public double AspectRatio
		{
			get { return Width / (double)Height; }
		}

		/// <summary>
		/// Produces "WxHxD", the same form LoadSizes parses back from sizes.txt.
		/// </summary>
		public override string ToString() {
			return string.Format("{0}x{1}x{2}", Width, Height, ColorDepth);
		}
	}

	static class LogoProject
	{
		/// <summary>
		/// The header is kept as raw bytes; the block count, the data length and the offset table
		/// start right after it, and block offsets are relative to this position.
		/// </summary>
		const int HeaderSize = 512;
		const string UpdaterScriptName = "updater-script";
		const string UpdateBinaryName = "update-binary";
		const string ImgNameFormat = "img{0}.png";
		const string BlockNameFormat = "block{0}.dat";
		public const string ImagePrefix = "image:";
		const string BlockPrefix = "binary:";
		const string SizesFileName = "sizes.txt";
		const string IgnoredFileName = "ignored.txt";

		/// <summary>
		/// Entries are "image:imgN.png W H D" or "binary:blockN.dat", with N one more than the
		/// entry's index.
		/// </summary>
		public static readonly List<string> BlockList = new List<string>();
		private static readonly SizeDialog dlgImageSize = new SizeDialog();
		/// <summary>
		/// Maps a raw buffer length to the size used to decode it; keys are byte lengths, not pixel
		/// counts.
		/// </summary>
		private static Dictionary<int, LogoSize> sizesDict;
		/// <summary>
		/// Block lengths the user declined to size; such blocks are stored as binary and the dialog
		/// is not shown for them again.
		/// </summary>
		private static List<int> ignoredSizes;

		public static string ProjectPath;

		static byte[] header;
		static ResourceManager rLoc;
		static IWin32Window dialogOwner;

		/// <summary>
		/// Set before certain throws: 3 for a corrupt logo, 4 for an empty project, 7 for an
		/// unknown size with no dialog owner, and 6 as CreateProject's fallback. It is never reset
		/// here.
		/// </summary>
		public static int ErrorCode = 0;

		public static void Init(ResourceManager resourceManager, IWin32Window owner)
		{
			rLoc = resourceManager;
			dialogOwner = owner;
			LoadSizes();
		}

		public static void Clear()
		{
			ProjectPath = null;
			BlockList.Clear();
		}

		/// <summary>
		/// Both files are recreated next to the executable, so they always reflect the current
		/// tables, including sizes the user added during extraction.
		/// </summary>
		public static void SaveSettings()
		{
			string dirPath = Path.GetDirectoryName(Application.ExecutablePath);
			if (dirPath != null) {
				string sizesPath = Path.Combine(dirPath, SizesFileName);
				FileStream outs;
				StreamWriter writer;

				using (outs = new FileStream(sizesPath, FileMode.Create))
				using (writer = new StreamWriter(outs)) {
					foreach (LogoSize size in sizesDict.Values)
						writer.WriteLine(size);
				}

				string ignoredPath = Path.Combine(dirPath, IgnoredFileName);
				using (outs = new FileStream(ignoredPath, FileMode.Create))
				using (writer = new StreamWriter(outs)) {
					foreach (int key in ignoredSizes)
						writer.WriteLine(key);
				}
			}
		}

		/// <summary>
		/// The tables are created before the try, so they are non-null even if reading fails and
		/// the error box is shown.
		/// </summary>
		static void LoadSizes()
		{
			sizesDict = new Dictionary<int, LogoSize>();
			ignoredSizes = new List<int>();
			try {
				string dirPath = Path.GetDirectoryName(Application.ExecutablePath);
				if (dirPath == null) return;
				string sizesPath = Path.Combine(dirPath, SizesFileName);
				if (File.Exists(sizesPath)) {
					string[] lines = File.ReadAllLines(sizesPath);
					foreach (string line in lines) {
						if (String.IsNullOrEmpty(line)) continue;
						// "720x1280x4" splits into three numbers; "720x1280" has no depth field
						// and defaults to 2. Lines with non-numeric width or height are skipped,
						// and a duplicate Key keeps the first entry.
						string[] nums = line.Split(new string[] { "x" }, StringSplitOptions.RemoveEmptyEntries);
						if (nums.Length >= 2) {
							Int32 width, height, colorDepth;
							if (Int32.TryParse(nums[0].Trim(), out width) == false)
								continue;
							if (Int32.TryParse(nums[1].Trim(), out height) == false)
								continue;
							if (nums.Length < 3 || Int32.TryParse(nums[2].Trim(), out colorDepth) == false)
								colorDepth = 2;
							LogoSize size = new LogoSize(width, height, colorDepth);
							if (sizesDict.ContainsKey(size.Key) == false)
								sizesDict.Add(size.Key, size);
						}
					}
				}

				string ignoredPath = Path.Combine(dirPath, IgnoredFileName);
				if (File.Exists(ignoredPath)) {
					string[] lines = File.ReadAllLines(ignoredPath);
					foreach (string line in lines) {
						Int32 key;
						if (Int32.TryParse(line.Trim(), out key))
							ignoredSizes.Add(key);
					}
				}
			} catch (Exception ex) {
				MessageBox.Show(dialogOwner, ExceptionHelper.GetExceptionMessage(ex),
					rLoc.GetString("strLogoLoadError") ?? "Sizes load error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}


		}

		/// <summary>
		/// Expands a 5-6-5 packed colour to 32-bit with alpha 0xFF. The low 5 bits go to the lowest
		/// byte, the middle 6 bits to the next byte, and the top 5 bits to the third byte. Scaling
		/// is x/32*256 = x*8, so 31 becomes 248, not 255.
		/// </summary>
		private static int Color16ToInt(ushort s)
		{
			Byte r = (Byte)(((s & 0x1F) / (double)0x20) * 0x100);
			Byte g = (Byte)((((s >> 5) & 0x3F) / (double)0x40) * 0x100);
			Byte b = (Byte)(((s >> 11) / (double)0x20) * 0x100);
			return unchecked((int)0xFF000000 | b << 16 | g << 8 | r);
		}

		/// <summary>
		/// The inverse mapping, equivalent to dropping the low 3 (or 2) bits: 248 and 255 both give
		/// 31, alpha is discarded, and 31 → 248 → 31 round-trips exactly.
		/// </summary>
		private static ushort IntToColor16(int color)
		{
			ushort s = 0;
			s |= (ushort)Math.Floor((byte)color / (double)0x100 * 0x20);
			s |= (ushort)((ushort)Math.Floor((byte)(color >> 8) / (double)0x100 * 0x40) << 5);
			s |= (ushort)((ushort)Math.Floor((byte)(color >> 16) / (double)0x100 * 0x20) << 11);
			return s;
		}

		/// <summary>
		/// Reads Width*Height pixels in row order, at 2 or 4 bytes each depending on ColorDepth.
		/// For example, 720x1280 at depth 2 consumes 1,843,200 bytes, and a shorter stream raises
		/// EndOfStreamException.
		/// </summary>
		public static Bitmap StreamToImage(BinaryReader reader, LogoSize logoSize)
		{
			Bitmap bitmap = new Bitmap(logoSize.Width, logoSize.Height);
			BitmapData data = bitmap.LockBits(new Rectangle(new Point(0, 0), logoSize.Size), ImageLockMode.WriteOnly, bitmap.PixelFormat);
			try {
				IntPtr imgbmp = data.Scan0;
				// A new Bitmap is 32bpp, so the stride is Width*4 and the count equals
				// Width*Height ints.
				int count = Math.Abs(data.Stride) * bitmap.Height / 4;
				int[] pixels = new int[count];
				for (int i = 0; i < count; i++) {
					if (logoSize.ColorDepth == 2) {
						pixels[i] = Color16ToInt(reader.ReadUInt16());
					} else if (logoSize.ColorDepth == 4) {
						pixels[i] = reader.ReadInt32();
					}
				}

				Marshal.Copy(pixels, 0, imgbmp, count);
			} finally {
				bitmap.UnlockBits(data);
			}

			return bitmap;
		}

		/// <summary>
		/// The image passed in is disposed here, so callers must not use it afterwards.
		/// </summary>
		public static byte[] ImageToArray(Image img, int colorDepth)
		{
			using(MemoryStream stream = new MemoryStream())
			using(BinaryWriter writer = new BinaryWriter(stream)) {
				ImageToStream(writer, img, colorDepth);
				img.Dispose();
				stream.Seek(0, SeekOrigin.Begin);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Pixels are read as 32-bit ARGB (a copy is made if needed) and written row by row, at 2
		/// bytes each for depth 2 and 4 bytes for depth 4; any other depth writes nothing. Progress
		/// values run from 0 to 99.
		/// </summary>
		public static void ImageToStream(BinaryWriter writer, Image img, int colorDepth, ProgressHadler progress = null)
		{
			Bitmap bitmap;
			if (img is Bitmap && img.PixelFormat == PixelFormat.Format32bppArgb)
				bitmap = (Bitmap)img;
			else
				bitmap = new Bitmap(img);

			try {
				BitmapData data = bitmap.LockBits(new Rectangle(new Point(0, 0), bitmap.Size), ImageLockMode.ReadOnly, bitmap.PixelFormat);
				try {
					IntPtr imgbmp = data.Scan0;
					int count = Math.Abs(data.Stride) * bitmap.Height / 4;
					int[] pixels = new int[count];
					Marshal.Copy(imgbmp, pixels, 0, count);
					for (int i = 0; i < count; i++) {
						// Progress is reported once a percent, not once a pixel.
						if (progress != null && (i == 0 || 100 * i / count != 100 * (i - 1) / count))
							progress(100 * i / count);
						if (colorDepth == 2) {
							writer.Write(IntToColor16(pixels[i]));
						} else if (colorDepth == 4) {
							writer.Write(pixels[i]);
						}
					}
				} finally {
					bitmap.UnlockBits(data);
				}
			} finally {
				// The copy made above is disposed; the caller's image is left to the caller.
				if (bitmap != img)
					bitmap.Dispose();
			}
		}

		internal static Image ImageFromFile(string fileName)
		{
			// Image.FromStream needs its stream to stay open while the image is in use, so the file
			// is read into a memory stream that lives as long as the image and the file stays free.
			return Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName)));
		}

		/// <summary>
		/// The target folder must already exist, since header.bin is written into it first. Blocks
		/// are extracted before project.txt is written, so a failure leaves no project file. Any
		/// error clears ProjectPath and is rethrown, so the method only ever returns true.
		/// </summary>
		public static bool CreateProject(string logoFileName, string path, IntProgressHadler progressHadler)
		{
			ProjectPath = path;
			try {
				BlockList.Clear();

				using (FileStream logoStream = File.OpenRead(logoFileName))
				using (BinaryReader readerLogo = new BinaryReader(logoStream)) {
					int dataLen;
					CreateProjectReadHeader(readerLogo, out dataLen);
					CreateProjectExtractImages(dataLen, readerLogo, progressHadler);
				}

				CopyUpdateFilesFromProgramToProject();
				SaveProjectFile();
				return true;
			} catch {
				ProjectPath = null;
				if (ErrorCode == 0)
					ErrorCode = 6;
				throw;
			}
		}

		/// <summary>
		/// After the 512 header bytes come the block count (skipped here) and the data length. A
		/// length larger than the rest of the file marks the logo as broken. The stream is then
		/// rewound to the table start so that CreateProjectExtractImages reads both fields again.
		/// </summary>
		static void CreateProjectReadHeader(BinaryReader readerLogo, out int dataLen)
		{
			header = readerLogo.ReadBytes(HeaderSize);
			File.WriteAllBytes(Path.Combine(ProjectPath, "header.bin"), header);
			readerLogo.ReadUInt32();
			dataLen = (int)readerLogo.ReadUInt32();
			if (dataLen > readerLogo.BaseStream.Length - HeaderSize) {
				ErrorCode = 3;
				throw new Exception(rLoc.GetString("strLogoDecExtBroken"));
			}
			readerLogo.BaseStream.Seek(HeaderSize, SeekOrigin.Begin);
		}

		/// <summary>
		/// The table's copy of the data length must equal the one just validated. Each block spans
		/// from its offset to the next offset, and the last ends at dataLen. For example, offsets
		/// 16 and 1016 with dataLen 3000 give blocks of 1000 and 1984 bytes. Offsets are assumed to
		/// be ascending.
		/// </summary>
		static void CreateProjectExtractImages(int dataLen, BinaryReader readerLogo, IntProgressHadler progressHadler)
		{
			int count = (int)readerLogo.ReadUInt32();
			if (readerLogo.ReadUInt32() != dataLen) {
				ErrorCode = 3;
				throw new Exception(rLoc.GetString("strLogoDecExtBroken"));
			}
			int[] offsets = new int[count];
			for (int i = 0; i < count; i++) {
				offsets[i] = (int)readerLogo.ReadUInt32();
			}
			for (int i = 0; i < count; i++) {
				if (progressHadler != null)
					progressHadler(i + 1, count);
				GC.Collect();

				readerLogo.BaseStream.Seek(HeaderSize + offsets[i], SeekOrigin.Begin);
				int blockSize = (i < count - 1) ? offsets[i + 1] - offsets[i] : dataLen - offsets[i];
				using (MemoryStream stream = new MemoryStream(readerLogo.ReadBytes(blockSize)))
					DecompressBlock(stream);
			}
		}

		/// <summary>
		/// One BlockList entry per line, overwriting any previous file; OpenProject reads these
		/// lines back verbatim.
		/// </summary>
		static void SaveProjectFile()
		{
			using (FileStream fs = new FileStream(Path.Combine(ProjectPath, "project.txt"), FileMode.Create, FileAccess.Write, FileShare.Read))
			using (StreamWriter sw = new StreamWriter(fs)) {
				foreach (string blockName in BlockList) {
					sw.WriteLine(blockName);
				}
			}
		}

		/// <summary>
		/// Existing copies in the project folder are overwritten; missing source files are silently
		/// skipped.
		/// </summary>
		static void CopyUpdateFilesFromProgramToProject()
		{
			string dirPath = Path.GetDirectoryName(Application.ExecutablePath);
			if (dirPath != null) {
				if (File.Exists(Path.Combine(dirPath, UpdaterScriptName)))
					File.Copy(Path.Combine(dirPath, UpdaterScriptName), Path.Combine(ProjectPath, UpdaterScriptName), true);
				if (File.Exists(Path.Combine(dirPath, UpdateBinaryName)))
					File.Copy(Path.Combine(dirPath, UpdateBinaryName), Path.Combine(ProjectPath, UpdateBinaryName), true);
			}
		}

		/// <summary>
		/// The decompressed length alone decides the block type. If the length is unknown, not
		/// ignored, and a dialog owner exists, the user picks a size. OK records that size under
		/// the block length, while Cancel or a dialog error adds the length to ignoredSizes.
		/// Without an owner, unknown lengths become binary blocks.
		/// </summary>
		static void DecompressBlock(MemoryStream stream)
		{
			byte[] decompressedData = DecompressStream(stream);
			int blockLength = decompressedData.Length;
			if (!sizesDict.ContainsKey(blockLength)) {
				if (!ignoredSizes.Contains(blockLength) && dialogOwner != null) {
					try {
						dlgImageSize.SetBuffer(decompressedData, LogoSize.Empty);
						if (dlgImageSize.ShowDialog(dialogOwner) == DialogResult.OK) {
							sizesDict.Add(blockLength, dlgImageSize.SelectedSize);
						} else {
							ignoredSizes.Add(blockLength);
						}
					} catch {
						ignoredSizes.Add(blockLength);
					}					
				}
			}

			if (sizesDict.ContainsKey(blockLength)) {
				AddImageBlock(decompressedData);
			} else {
				AddBinaryBlock(decompressedData);
			}
		}

		/// <summary>
		/// The number comes from BlockList.Count, so images and binaries share one sequence: a
		/// third block is img3.png even if the first two were binary.
		/// </summary>
		private static void AddImageBlock(byte[] decompressedBytes)
		{
			Bitmap img;
			LogoSize logoSize = sizesDict[decompressedBytes.Length];
			using (BinaryReader readerImg = new BinaryReader(new MemoryStream(decompressedBytes)))
				img = StreamToImage(readerImg, logoSize);
			if (img != null) {
				string imgName = string.Format(ImgNameFormat, BlockList.Count + 1);
				BlockList.Add(String.Format("{0}{1} {2} {3} {4}", ImagePrefix, imgName, img.Width, img.Height, logoSize.ColorDepth));
				img.Save(Path.Combine(ProjectPath, imgName), ImageFormat.Png);
				img.Dispose();
			}
		}

		private static void AddBinaryBlock(byte[] decompressedBytes)
		{
			string blockName = string.Format(BlockNameFormat, BlockList.Count + 1);
			File.WriteAllBytes(Path.Combine(ProjectPath, blockName), decompressedBytes);
			BlockList.Add(BlockPrefix + blockName);
		}

		/// <summary>
		/// The zlib stream leaves outputStream open, and Close must run before ToArray so the final
		/// decompressed bytes are flushed into it.
		/// </summary>
		static byte[] DecompressStream(MemoryStream stream)
		{
			byte[] compressedBytes = stream.ToArray();
			using (MemoryStream outputStream = new MemoryStream()) {
				Ionic.Zlib.ZlibStream dc = new Ionic.Zlib.ZlibStream(outputStream, Ionic.Zlib.CompressionMode.Decompress, Ionic.Zlib.CompressionLevel.BestCompression, true);
				dc.Write(compressedBytes, 0, compressedBytes.Length);
				dc.Close();
				return outputStream.ToArray();
			}
		}

		/// <summary>
		/// Requires a header.bin of exactly 512 bytes and a project.txt. Otherwise it returns false
		/// and leaves header, BlockList and ProjectPath untouched.
		/// </summary>
		public static bool OpenProject(string path)
		{
			if (File.Exists(Path.Combine(path, "header.bin"))) {
				byte[] headerData = File.ReadAllBytes(Path.Combine(path, "header.bin"));
				if (headerData.Length == HeaderSize) {
					header = headerData;
					string projectPath = Path.Combine(path, "project.txt");
					if (File.Exists(projectPath)) {
						string[] lines = File.ReadAllLines(projectPath);
						BlockList.Clear();
						BlockList.AddRange(lines);
						ProjectPath = path;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Layout: header bytes 0-3, data length, header bytes 8-511, block count, data length,
		/// offset table, then the blocks. Offsets start at 8+4*count, so blocks of 100, 200 and 50
		/// bytes get offsets 20, 120 and 320, with data length 370. The header must already be
		/// loaded by CreateProject or OpenProject.
		/// </summary>
		public static void PackProject(IntProgressHadler progressHadler, string logoPath)
		{
			int dataLen;
			List<byte[]> blocks = CompressBlocks(out dataLen, progressHadler);
			if (BlockList.Count == 0) {
				ErrorCode = 4;
				throw new Exception(rLoc.GetString("strNothingToPack"));
			}

			// File.OpenWrite does not truncate, so an old, longer file would keep trailing bytes
			// without this delete.
			if (File.Exists(logoPath))
				File.Delete(logoPath);

			using (FileStream logoStream = File.OpenWrite(logoPath))
			using (BinaryWriter writer = new BinaryWriter(logoStream)) {
				writer.Write(header, 0, 4);
				writer.Write(dataLen);
				writer.Write(header, 8, 504);
				writer.Write(BlockList.Count);
				writer.Write(dataLen);

				int ptr = 0;
				for (int i = 0; i < BlockList.Count; i++) {
					writer.Write(8 + BlockList.Count * 4 + ptr);
					ptr += blocks[i].Length;
				}

				for (int i = 0; i < BlockList.Count; i++)
					writer.Write(blocks[i]);
			}
		}

		public static void MakeUpdateZip(string logoPath, string resultZipPath)
		{
			MakeZip(logoPath, null, resultZipPath);
			string successTitle = rLoc.GetString("strUpdateZipCreated") ?? "Flashable {0} created";
			if (dialogOwner != null)
				MessageBox.Show(dialogOwner, String.Format(successTitle, resultZipPath));
		}

		/// <summary>
		/// Starts from the zip embedded as a resource and puts the logo at its root. It then adds
		/// the optional script resource and the project's own updater-script and update-binary
		/// under META-INF/com/google/android/. ProjectPath must be set, since Path.Combine throws
		/// on null.
		/// </summary>
		private static void MakeZip(string logoPath, string scriptAddr, string resultZipPath)
		{
			Assembly asm = Assembly.GetAssembly(typeof(LogoProject));
			using (ZipFile zip = ZipFile.Read(asm.GetManifestResourceStream("LogoBuilder.Resources.update.zip"))) {
				zip.AddFile(logoPath, "");
				if (!String.IsNullOrEmpty(scriptAddr)) {
					Stream stream = asm.GetManifestResourceStream(scriptAddr);
					zip.AddEntry("META-INF/com/google/android/updater-script", stream);
				}
				string updaterscript = Path.Combine(ProjectPath, UpdaterScriptName);
				if (File.Exists(updaterscript))
					zip.AddFile(updaterscript, @"META-INF/com/google/android/");
				string updateBinary = Path.Combine(ProjectPath, UpdateBinaryName);
				if (File.Exists(updateBinary)) {
					zip.AddFile(updateBinary, @"META-INF/com/google/android/");
				}

				zip.Save(resultZipPath);
			}
		}

		static void SaveZip(ZipFile zip, string zipPath)
		{
			if (File.Exists(zipPath))
				File.Delete(zipPath);
			zip.Save(zipPath);
		}

		/// <summary>
		/// Progress is reported zero-based here, unlike extraction's one-based count. The returned
		/// length counts the 8 bytes of count and length fields plus the offset table, matching the
		/// value CreateProjectReadHeader checks.
		/// </summary>
		private static List<byte[]> CompressBlocks(out int dataLength, IntProgressHadler progressHadler)
		{
			List<byte[]> blockData = new List<byte[]>();
			if (BlockList.Count == 0) {
				dataLength = 0;
				return new List<byte[]>();
			}

			int totalLength = 0;

			for (int i = 0; i < BlockList.Count; i++) {
				if (progressHadler != null)
					progressHadler(i, BlockList.Count);
				GC.Collect();
				byte[] compressedData;
				string s = BlockList[i];
				if (s.Contains(ImagePrefix)) {
					compressedData = CompressImage(Path.Combine(ProjectPath, ExtractImageName(s)), ExtractColorDepth(s));
				} else {
					using (FileStream fs = File.OpenRead(Path.Combine(ProjectPath, s.Substring(BlockPrefix.Length))))
						compressedData = CompressStream(fs);
				}
				totalLength += compressedData.Length;
				blockData.Add(compressedData);
			}

			dataLength = 8 + 4 * BlockList.Count + totalLength;
			return blockData;
		}

		/// <summary>
		/// "image:img1.png 720 1280 4" splits into four fields and yields 4. A missing,
		/// non-numeric, or out-of-range fourth field yields 2.
		/// </summary>
		private static int ExtractColorDepth(string blockName)
		{
			string[] args = blockName.Split(new char[] { ' ' });
			Int32 depth;
			if (args.Length > 3 && Int32.TryParse(args[3], out depth)) {
				if (depth == 2 || depth == 4) {
					return depth;
				}
			}
			return 2;
		}

		/// <summary>
		/// Strips the prefix and keeps the first space-separated token as the file name, e.g.
		/// "img1.png".
		/// </summary>
		private static string ExtractImageName(string blockName)
		{
			string[] args = blockName.Substring(ImagePrefix.Length).Split(new char[] { ' ' });
			return args[0];
		}

		/// <summary>
		/// Dimensions come from the PNG itself, not from the W and H fields of the entry.
		/// </summary>
		private static byte[] CompressImage(string fileName, int colorDepth)
		{
			Image img = ImageFromFile(fileName);
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream)) {
				ImageToStream(writer, img, colorDepth);
				img.Dispose();
				stream.Seek(0, SeekOrigin.Begin);
				return CompressStream(stream);
			}
		}

		/// <summary>
		/// Compresses from the current position to the end; disposing the zlib stream flushes it
		/// while leaving outputStream open for ToArray.
		/// </summary>
		private static byte[] CompressStream(Stream source)
		{
			using (MemoryStream outputStream = new MemoryStream()) {
				int sLen = (int)(source.Length - source.Position);
				byte[] sArr = new byte[sLen];
				source.Read(sArr, 0, sLen);

				using (Stream dc = new Ionic.Zlib.ZlibStream(outputStream, Ionic.Zlib.CompressionMode.Compress, Ionic.Zlib.CompressionLevel.BestCompression, true)) {
					dc.Write(sArr, 0, sLen);
				}
				return outputStream.ToArray();
			}
		}

		/// <summary>
		/// The file is raw and uncompressed, so its total length is the lookup key. A size chosen
		/// in the dialog is remembered for later calls; Cancel throws, and with no dialog owner an
		/// unknown length sets error code 7.
		/// </summary>
		public static Image BootLogoToImage(string fileName)
		{
			using (FileStream stream = File.OpenRead(fileName)) {
				int totalLength = (int)stream.Length;
				if (dialogOwner != null) {
					if (!sizesDict.ContainsKey(totalLength)) {
						dlgImageSize.SetBuffer(File.ReadAllBytes(fileName), LogoSize.Empty);
						if (dlgImageSize.ShowDialog(dialogOwner) == DialogResult.OK)
							sizesDict.Add(totalLength, dlgImageSize.SelectedSize);
						else
							throw new Exception(rLoc.GetString("strImageSizeNotSetted"));
					}
				} else
					if (!sizesDict.ContainsKey(totalLength)) {
						ErrorCode = 7;
						throw new Exception("Can't detect image dimensions and Color depth in headlese mode");
					}
				using (BinaryReader reader = new BinaryReader(stream)) {
					return StreamToImage(reader, sizesDict[totalLength]);
				}
			}
		}

		public static void UnpackBootLogo(Image image, string fileName, ImageFormat format)
		{
			image.Save(fileName, format);
		}

		/// <summary>
		/// Always writes 2 bytes per pixel, whatever depth the image came from.
		/// </summary>
		public static void ImageToBootLogo(Image image, string bootLogoFileName, ProgressHadler progressHadler)
		{
			using (FileStream stream = File.Create(bootLogoFileName))
			using (BinaryWriter writer = new BinaryWriter(stream)) {
				ImageToStream(writer, image, 2, progressHadler);
			}
		}

		/// <summary>
		/// Reinterprets the existing pixel bytes with new dimensions rather than scaling them. For
		/// example, 720x1280 at depth 2 becomes 1,843,200 bytes that are then read as 1280x720. A
		/// newSize needing more bytes than exist raises EndOfStreamException. The PNG is
		/// overwritten in place, which works because ImageFromFile does not hold the file open.
		/// </summary>
		public static void ChangeImageSize(int blockInd, LogoSize newSize, bool addSizeToDefaults = true)
		{
			string filename = Path.Combine(ProjectPath, ExtractImageName(BlockList[blockInd]));
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream)) {
				using (Image img = ImageFromFile(filename))
					ImageToStream(writer, img, ExtractColorDepth(BlockList[blockInd]));
				stream.Seek(0, SeekOrigin.Begin);
				using (BinaryReader reader = new BinaryReader(stream))
				using (Bitmap img = StreamToImage(reader, newSize)) {
					img.Save(filename, ImageFormat.Png);
				}
			}			
			// The name is rebuilt from blockInd+1, which matches the numbering AddImageBlock used.
			BlockList[blockInd] = String.Format("{0}{1} {2} {3} {4}",
				ImagePrefix, string.Format(ImgNameFormat, blockInd + 1), newSize.Width, newSize.Height, newSize.ColorDepth);
			SaveProjectFile();

			if (addSizeToDefaults) {
				int key = newSize.Key;
				if (sizesDict.ContainsKey(key))
					sizesDict[key] = newSize;
				else
					sizesDict.Add(key, newSize);
			}
		}

		/// <summary>
		/// True only when the length is a multiple of 4 and every little-endian 32-bit word has
		/// 0xFF in its top byte, i.e. fully opaque ARGB. An empty array gives true; null or an odd
		/// length gives false.
		/// </summary>
		public static bool LooksLike32Bit(byte[] buffer)
		{
			try {
				if (buffer == null)
					return false;
				if (buffer.Length % 4 != 0)
					return false;
				int count = buffer.Length / 4;
				using (MemoryStream stream = new MemoryStream(buffer))
				using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8)) {
					for (int i = 0; i < count; i++)
						if (reader.ReadUInt32() < 0xFF000000)
							return false;
				}
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Picks the known size whose pixel area (depth ignored) is closest to sizeMult and returns
		/// its width/height. Ties keep the first match found, and an exact match stops the search.
		/// For example, 921,600 matches 720x1280 and gives 0.5625; an empty table returns
		/// defaultRatio.
		/// </summary>
		public static double FindNearestRatioForBufSize(int sizeMult, double defaultRatio = 0.5625/*9/16*/)
		{
			double ratio = defaultRatio;
			int min = Int32.MaxValue;
			foreach (var kv in sizesDict) {
				int abs = Math.Abs(sizeMult - kv.Value.Width * kv.Value.Height);
				if (min > abs) {
					min = abs;
					ratio = kv.Value.Width / (double)kv.Value.Height;
					if (abs == 0)
						break;
				}
			}
			return ratio;
		}
	}
}
