/*
 * Declares Coredll imports for font handles and font resources. FontEx writes a LOGFONT layout
 * into a zeroed buffer, creates a font handle from it, and deletes the handle on Dispose or
 * finalization. Its drawString draws with a managed Font of the stored face name and height.
 * PrivateFont registers each .ttf file once through a shared instance and unregisters all of them
 * on dispose.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;

using melsatix.ce;
using melsatix.ui;

namespace melsatix.drawing {
 

	/// <summary>
	/// Wrapper for some GDI functions (in coredll)
	/// </summary>

public class GDI {
	const string DllName = "Coredll";
	
	[DllImport(DllName)]static internal extern IntPtr CreateFontIndirect(IntPtr ip);
	[DllImport(DllName)]static internal extern bool  DeleteObject(IntPtr hObject);
	[DllImport(DllName)]static internal extern IntPtr SelectObject(IntPtr hdc, IntPtr  hgdiobj);

	[DllImport(DllName)]static public extern int  AddFontResource(string lpszFilename);
	[DllImport(DllName)]static public extern bool RemoveFontResource(string lpFileName);


}//class GDI

	/// <summary>
	/// FontEx- handles font creation (antialiasedClear) and drawing
	/// </summary>
	
public class FontEx : IDisposable {
	private IntPtr	handle;
	float emHeight;
	string faceName;

	const int liHeight		= 0;	// LOGFONT.lfHeight
	const int liCharSet		= 23;	// LOGFONT.lfCharSet
	const int liPitch		= 27;	// LOGFONT.lfPitchAndFamily
	const int liFontname	= 28;	// LOGFONT.lfFaceName

	public void Dispose() {
		if (handle != IntPtr.Zero)
			GDI.DeleteObject(handle);
		// Zeroing the handle makes any later Dispose call skip DeleteObject.
		handle = IntPtr.Zero;
		GC.SuppressFinalize(this);
	}//Dispose

	public FontEx(IntPtr hFont) {
		handle = hFont;
	}

	~FontEx() {
		Dispose();
	}
	public void drawString(Graphics gr, string text, float x, float y) {
		using (Font f = new Font(faceName, emHeight))
			gr.DrawString(text, f, Brushes.Black, x, y);
	}//drawString
	public float Size {
		get {return emHeight;}
	}
	
	public unsafe static FontEx createClearTypeFont(string faceName, float height) {
		byte[] ba = new byte[200];
		MemoryStream ms		= new MemoryStream(ba, true);
		BinaryWriter bw		= new BinaryWriter(ms, Encoding.Default);
		float mmFaktor		= GraphicsHelper.FaktorMmToScreen;
		// A negative LOGFONT height selects character height. With height 10 at 96 pixels per
		// inch, 10*3.78 gives -37.8, and times 25.4/72 gives -13.3, stored as -13 after
		// truncation, so height acts as points.
		float emSize		= -height*mmFaktor;
		emSize				= emSize * 25.4f/72f;
		bw.Seek(liHeight, SeekOrigin.Begin);
		bw.Write((int)emSize);
		bw.Seek(liCharSet, SeekOrigin.Begin);
		bw.Write((byte)1);
		bw.Seek(liPitch, SeekOrigin.Begin);
		bw.Write((byte)16);		// PITCH_AND_FAMILY
		bw.Seek(liFontname, SeekOrigin.Begin);
		
		// we store the fontname directly in the struct, two bytes a character
		int fMax			= Math.Min(faceName.Length, 31);
		// At most 31 UTF-16 units are written from offset 28, leaving the 32nd unit of lfFaceName
		// zero as terminator, well inside the 200-byte buffer.
		for (int i=0; i < fMax; i++)
			bw.Write((short)faceName[i]);
		bw.Flush();
		// The buffer stays pinned while CreateFontIndirect reads it; the returned handle is owned
		// by the new FontEx.
		fixed (byte*bp = &ba[0]) {
			IntPtr ptr	 = new IntPtr(bp);	
			IntPtr hfont = GDI.CreateFontIndirect(ptr);
			FontEx result = new FontEx(hfont);
			result.emHeight = height;
			result.faceName = faceName;
			return result;
		}//fixed
	}//createClearTypeFont

}//FontEx



	/// <summary>
	/// PrivateFont- adds a font resource to GDI and provides a static factory method create
	/// </summary>

public class PrivateFont : IDisposable {
	private static PrivateFont myInstance;
	
	/// <summary>
	/// htFonts: (string filename -> full path name)
	/// </summary>
	
	private System.Collections.Hashtable htFonts = new System.Collections.Hashtable();
	public PrivateFont() {
	}

	~PrivateFont() {
		Dispose(false);
	}//Destructor
	
	private Font doCreate(string fileName, float emSize, FontStyle fs) {
		if (htFonts == null)
			throw new ObjectDisposedException("PrivateFont");
		// The cache key is the name as passed, so "Clock" and "Clock.ttf" are registered
		// separately.
		string fo = htFonts[fileName] as string;
		if (fo == null) {
			string fshort = fileName;
			if (!fileName.EndsWith(".ttf")) fileName += ".ttf";
			if (!File.Exists(fileName)) {
				fileName = Path.Combine(UIAppBase.AppPath, fileName);
				if (!File.Exists(fileName)) throw new FileNotFoundException();
			}
			int n = GDI.AddFontResource(fileName);
			// AddFontResource reports the number of fonts added; zero means nothing was
			// registered.
			if (n == 0) throw new Exception();

			htFonts[fshort] = fileName;
		}
		// The family name comes from the file name ("Clock" and "Clock.ttf" both give "Clock"), so
		// it must match the font's own family name.
		string fn = Path.GetFileNameWithoutExtension(fileName);
		Font ft = new Font(fn, emSize, fs);
		return ft;
	}//doCreate

	public static Font create(string fileName, float emSize, FontStyle fs) {
		if (myInstance == null)
			myInstance = new PrivateFont();
		return myInstance.doCreate(fileName, emSize, fs);
	}//create

	protected virtual void Dispose(bool fDisposing)	{
		if (htFonts != null) {
			// Removes every path registered by doCreate; afterwards htFonts is null and doCreate
			// throws ObjectDisposedException.
			foreach (string fn in htFonts.Values) {
				bool bStatus = GDI.RemoveFontResource(fn);
			}//foreach
			htFonts = null;
		}
	}

	public void Dispose()  {
		Dispose(true);
		GC.SuppressFinalize(this);
	}//Dispose  

}//PrivateFont
}//namespace melsatix.drawing
