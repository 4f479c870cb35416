using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using melsatix.ce;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;
using loc;

namespace melsatix.ui
{
/// <summary>
/// MainForm must be set before controls are created!
/// </summary>
public class UIAppBase
{
	public static Form MainForm;
	public static String HelpFile;

	private const uint SHCNE_ASSOCCHANGED = 0x8000000;
	private const uint SHCNF_IDLIST = 0;



	public static string AppPath
	{
		get
		{
			// Location is the plain file system path of the library, which lies beside the
			// program.
			String sPath = System.IO.Path.GetDirectoryName
				(Assembly.GetExecutingAssembly().Location);
			return sPath;
		}
	}

	static string _HelpFile
	{
		get
		{
			return Path.Combine(AppPath, HelpFile);
		}
	}

	public static bool shellOpen(String str)
	{
		return CeUtil.processExecute("iexplore.exe", str);
	}

	/// <summary>
	/// Öffnet die HelpFile im Browser mit einem anchor
	/// </summary>
	/// <param name="arg"></param>
	public static void showHelp(String arg)
	{
		if (HelpFile==null)
			return;
		// A per-language page such as "name_de.html" is preferred, with "name.html" as the
		// fallback.
		string twoLetter = L.Culture.TwoLetterISOLanguageName;
		string fileName = _HelpFile+"_"+twoLetter+".html";
		if (!File.Exists(fileName))
		{
			fileName = _HelpFile+".html";
		}
		fileName = "file://"+fileName;
		if (arg!=null)
			fileName = fileName+"#"+arg;
		if (!shellOpen(fileName))
		{
			MessageBox.Show("No help available");
		}
	}


	static string name;
	/// <summary>
	/// Kurzname der Anwendung ohne Leerzeichen
	/// </summary>
	public static String Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	/// <summary>
	/// Kompletter Dateiname der .exe. z.Bsp. "c:\Program_Files\Zeichen2D\Zeichen2D.exe"
	/// </summary>
	public static String AppFileName
	{	// c:\Program_Files\Zeichen2D\Zeichen2D.exe
		get 
		{
			String fn = CeUtil.getModuleFileName(0);  // c:\Program_Files\Zeichen2D\Zeichen2D.exe
			return fn;
		}
	}

	/// <summary>
	/// Extensions ohne Punkt z.Bsp. 
	///   UIAppBase.registerExtensions(melsatix.zeichne2d.GeoDoc.GEO_EXT);
	/// </summary>
	/// <param name="ext"></param>
	public static void registerExtensions(params String[] ext)
	{
		try
		{
			RegistryKey reg = Registry.ClassesRoot;
			Assembly appAssembly = Assembly.GetCallingAssembly();
			// The ProgID is Name plus "file", with spaces turned into 'X' and lower-cased; for
			// Name "My App" it is "myappxfile".
			String strApp = Name+"file";
			strApp = strApp.Replace(' ','X');
			strApp = strApp.ToLower();
			String strCommand = "\""+AppFileName+"\" %1";
			String strIcon = ""+AppFileName+",0";
			RegistryKey keyApp = null;
			try
			{
				// Removes any earlier registration so no stale subkeys remain; a missing key
				// throws ArgumentException, which is ignored.
				reg.DeleteSubKeyTree(strApp);	
			}
			catch (ArgumentException)
			{}
			keyApp = reg.CreateSubKey(strApp);
			keyApp.SetValue(null, Name+" File");
			keyApp.Close();
			keyApp = reg.CreateSubKey(strApp+"\\Shell\\Open\\Command");
			keyApp.SetValue(null, strCommand);
			keyApp.Close();
			keyApp = reg.CreateSubKey(strApp+"\\DefaultIcon");
			keyApp.SetValue(null, strIcon);
			keyApp.Close();
			for (int j=0; j<ext.Length; j++)
			{
				// Extensions are given without the dot and stored in upper case; each points to
				// the ProgID above.
				keyApp = reg.CreateSubKey("."+ext[j].ToUpper());
				keyApp.SetValue(null, strApp);
				keyApp.Close();
			}
			reg.Close();
		}
		catch (Exception e)
		{
			// Writing to HKEY_CLASSES_ROOT can fail without rights; the error is only written to
			// the debug output.
			Debug.Write(e);
		}
	}
}
}
