using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using melsatix.lic;
using synovik;
using loc;

namespace melsatix.ui
{
	/// <summary>
	/// Application base: version, licence state and the options object, which is saved with
	/// SynovikSerializer to "Name.options" in the user's application-data folder. The file's first
	/// line names the options type, so loadOptions needs no argument.
	/// </summary>
	public class UIApp : UIAppBase
	{
		public static string Version;
		public static string ProductVerSignature;
		public static string ProductRegKey;
		public static LicenseInfo LicInfo;
		public static object options;

		public static object Options
		{
			get { return options; }
		}

		static string OptionsFile
		{
			get
			{
				string dir=Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				Directory.CreateDirectory(dir);
				return Path.Combine(dir, Name+".options");
			}
		}

		public static void saveOptions(object o)
		{
			StreamWriter sw=new StreamWriter(OptionsFile, false, Encoding.UTF8);
			sw.WriteLine(o.GetType().AssemblyQualifiedName);
			new SynovikSerializer().Serialize(sw, o);
			sw.Close();
		}

		/// <summary>
		/// The object saved by saveOptions, or null when nothing was saved or it cannot be read.
		/// </summary>
		public static object loadOptions()
		{
			if(!File.Exists(OptionsFile))
				return null;
			StreamReader sr=new StreamReader(OptionsFile, Encoding.UTF8);
			try
			{
				Type t=Type.GetType(sr.ReadLine(), true);
				return new SynovikSerializer().Deserialize(sr, t);
			}
			catch(Exception)
			{
				return null;
			}
			finally
			{
				sr.Close();
			}
		}

		public static void showAboutBox()
		{
			string reg=(LicInfo==null || LicInfo.IsEnough) ? L.format("Unregistered§de:Nicht registriert") : L.format("Registered§de:Registriert");
			MessageBox.Show(String.Format("{0}\r\nVersion {1}\r\n{2}", Name, Version, reg), L.format("About§de:Über"));
		}
	}
}
