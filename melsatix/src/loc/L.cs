/*
 * Returns the segment of a '§'-separated string whose prefix matches the two-letter language of
 * L's static culture, or else the leading default text. Setting L.Culture raises CultureChanged. A
 * menu command opens LanguageSelector, which previews its captions in the selected language and
 * hands its choice back only on OK.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using System.Drawing;
using melsatix;
using melsatix.ui;

namespace loc {
	/// <summary>
	/// Summary description for LanguageSelector.
	/// </summary>
	internal class LanguageSelector : Form {
		private RadioButton rbEnglish;
		private RadioButton rbGerman;
		private Label labInfo;
		public CultureInfo Culture;

		
		public LanguageSelector() {
			InitializeComponent();
			rbGerman.CheckedChanged += new EventHandler(rbCheckedChanged);
			UIHelper.addOKCancel(this);
		}

		protected override void Dispose( bool disposing ) {
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			rbEnglish			= new RadioButton();
			rbGerman			= new RadioButton();
			labInfo				= new Label();
			rbEnglish.Location	= new Point(16, 16);
			rbEnglish.Size		= new Size(112, 20);
			rbEnglish.CheckedChanged += new EventHandler(rbCheckedChanged);

			rbGerman.Location	= new Point(16,48);
			rbGerman.Size		= new Size(112, 20);
			
			labInfo.Location	= new Point(16,88);
			labInfo.Size		= new Size(208, 88);
			labInfo.Text		= "label1";
			ClientSize			= new System.Drawing.Size(234, 303);
			Controls.Add(labInfo);
			Controls.Add(this.rbGerman);
			Controls.Add(this.rbEnglish);
			
		}
		#endregion
		
		void rbCheckedChanged(object sender, EventArgs e) {
			// Both buttons raise this when one is checked and the other unchecked; taking the
			// culture from rbGerman alone makes both calls agree.
			string sLang	= rbGerman.Checked ? "de-de" : "en-us";
			Culture			= new CultureInfo(sLang);
			init();
		}//rbCheckedChanged


		public void init() {
			CultureInfo ciOld = L.Culture;
			// Assigns the field rather than the Culture property, so this temporary switch for the
			// preview raises no CultureChanged event; the old value is restored right after the
			// captions are set.
			L.ci				  = Culture;

			this.Text				= L.format("Choose Language§de:Sprachwahl");
			rbEnglish.Text			= L.format("English§de:Englisch");
			rbGerman.Text			= L.format("German§de:Deutsch");
			labInfo.Text			= L.format(
				"Please restart the program after switching the language!\r\n" + 
				"§de:Bitte starten Sie das Programm nach dem Wechseln der Sprache neu!");
			L.ci					= ciOld;
			if (Culture.TwoLetterISOLanguageName == "de")
				rbGerman.Checked	= true;
			else
				rbEnglish.Checked	= true;
		}
	}//LanguageSelector
	
	
	
	public class L {
		public delegate void CultureChangedEventHandler(CultureInfo ci );

		///////////////////// field ///////////////////////
		internal static CultureInfo ci = CultureInfo.CurrentCulture;
		public static CultureInfo Culture {
			get { return ci; }
			set { 
				ci = value; 
				OnCultureChanged(ci);
			}		
		}//Culture

		private static string getLocalString(string str) {
			// Example with culture "de": "Language§de:Sprache" splits into "Language" and
			// "de:Sprache". The second starts with "de", so the text after the code and one
			// separator character, "Sprache", is returned.
			string[] sa = str.Split('§');
			string sLang;
			for (int i = 1; i < sa.Length; ++i) {
				sLang = sa[i];

				string currLang = ci.TwoLetterISOLanguageName;
				if (sLang.StartsWith(currLang)) {
					return sLang.Substring(currLang.Length+1);
				}//if
			}//for i
			return sa[0];
		}//getLocalString

		public static string format(string str) {
			return getLocalString(str);
		}//format
		public static string trimmed(string str) {
			return getLocalString(str).Trim();
		}//trimmed

		/// <summary>
		/// The format string is localized before string.Format, so every language segment must
		/// carry the placeholders used by par.
		/// </summary>
		public static string format(string format, params object[] par) {
			format		= getLocalString(format);
			return string.Format(format, par);
		}//format
		public static string trimmed(string format, params object[] par) {
			format		= getLocalString(format);
			return string.Format(format, par).Trim();
		}//trimmed

		static CultureChangedEventHandler  cultureChangedHandler;
		public static event CultureChangedEventHandler CultureChanged {
			add{
				cultureChangedHandler += value;
			}
			remove {
				cultureChangedHandler -= value;
			}
		}//CultureChanged

		private static void OnCultureChanged(CultureInfo ci) {
			if (cultureChangedHandler != null)
				cultureChangedHandler(ci);
		}//OnCultureChanged

		

		private static void showLanguageDialog(Form parent) {
			LanguageSelector f = FormCache.getForm(typeof(LanguageSelector)) as LanguageSelector;
			f.Culture = Culture;
			f.init();
			// Culture is assigned only on OK, so Cancel leaves L and its listeners untouched even
			// though the dialog changed its own Culture.
			if (UIHelper.showDialogFormHideParent(f, parent) == DialogResult.OK) {
				Culture  = f.Culture;
				FormCache.clear();
			}
		}//showLanguageDialog
		
		public static void insertLanguageChangeMiDlg(object iMenu) {
			// The caption is localized once, when the item is added.
			CmdItem ci = CmdItem.add(
				iMenu, 
				format("Language§de:Sprache"), 
				new EventHandler(miLanguageClick));
		}//insertLanguageChangeMiDlg
		
		private static void miLanguageClick(object sender, EventArgs e) {
			showLanguageDialog(UIAppBase.MainForm);
		}//miLanguageClick
		
		
		
	}//L (Localizer)
}//namespace loc
