using System;
using System.Reflection;
using System.Windows.Forms;
using melsatix.ui;
using melsatix.lic;
using brivalio.engine;
using brivalio.db;
using melsatix;

namespace brivalio.ui {
    public class BrivalioApp : UIApp {

        /// <summary>
        /// Hides UIApp.Options. The cast requires UIApp.options to hold an AppOptions.
        /// </summary>
        public static new AppOptions Options {
            get {
                if(UIApp.options == null) {
                    options = new AppOptions();
                }
                return (AppOptions)options;
            }
        }

        public static ISkin Skin;
        public static IDatabase CurrentDb;
        public static Game game;

        /// <summary>
        /// Options are loaded before MainForm is built. Skin is assigned only after that, so
        /// MainForm's constructor must not read Skin.
        /// </summary>
        public static void init() {
            Name = "Brivalio Chess";
            Version = Util.getAssVersion(Assembly.GetExecutingAssembly());
            ProductVerSignature = "sa";
            ProductRegKey = "examplevendor";
            LicInfo = LicenseInfo.load();
            UIApp.options = loadOptions();
            UIApp.MainForm = new MainForm();
            Skin = new DefaultSkin();
        }

        public static void run() {
            init();
            // Blocks until the main form closes.
            Application.Run(MainForm);
        }

        public static IGameInfo newGameInfo() {
            GameInfo gi = new GameInfo();
            gi.setTag("Event", "Brivalio match");
            gi.setDateToday();
            return gi;
        }
    }
}
