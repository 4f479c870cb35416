/*
 * Holds the UI's static application state: options, skin, current database and game. init sets the
 * name and version, loads licence data and options, creates the main form and then builds the
 * skin. run calls init and then enters the message loop on the main form. initSkin can be called
 * again later to replace the skin.
 */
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
        /// Creates a default AppOptions when none are loaded, so reads never return null.
        /// </summary>
        public static new AppOptions Options {
            get {
                if(UIApp.options == null) {
                    options = new AppOptions();
                }
                return (AppOptions)options;
            }
        }

        public static brivalio.ui.skin.ISkin Skin;
        public static string FontName = "brivalio";
        public static IDatabase CurrentDb;
        public static Game game;

        public static void init() {
            Name = "Brivalio Chess";
            Version = Util.getAssVersion(Assembly.GetExecutingAssembly());
            ProductVerSignature = "sa";
            ProductRegKey = "examplevendor";
            LicInfo = LicenseInfo.load();
            // Options must be set before initSkin, which reads Options.BoardOptions.
            UIApp.options = loadOptions();
            UIApp.MainForm = new MainForm();
            initSkin();
        }

        /// <summary>
        /// Makes the skin from Options.BoardOptions, disposing the old one.
        /// </summary>
        public static void initSkin() {
            if(Skin != null) {
                Skin.Dispose();
            }
            Skin = skin.SkinParameter.createSkin(Options.BoardOptions.ChessSetIdx);
            // Parameters are applied after creation, from the same BoardOptions that chose the
            // set.
            Skin.setParam(Options.BoardOptions);
        }

        public static void run() {
            init();
            Application.Run(MainForm);
        }

        /// <summary>
        /// A fresh header with the Event tag set and today's date.
        /// </summary>
        public static IGameInfo newGameInfo() {
            GameInfo gi = new GameInfo();
            gi.setTag("Event", "Brivalio match");
            gi.setDateToday();
            return gi;
        }
    }
}
