/*
 * Holds the application's settings as public fields with default values; BrivalioApp.Options
 * creates one when no options are loaded and casts the stored options to this type.
 */
using System;
using melsatix.lic;
using brivalio.engine;

namespace brivalio.ui {
    public class AppOptions {
        public string DataPath;
        public string LastOpenDb;
        public TimeControl TControl = new TimeControl();
        public bool ShowThinking = true;
        public bool fAnalyze = false;
        public EngineParameter EngineParams = new EngineParameter();
        public bool fSmallView = false;
        public brivalio.ui.skin.SkinParameter BoardOptions = new brivalio.ui.skin.SkinParameter();
        public bool DragAndDrop = true;

        /// <summary>
        /// Defaults: fixed time per move with MoveTime 1000, and a 1024 KB hash table.
        /// </summary>
        public AppOptions() {
            // Field initializers run before this body, so TControl and EngineParams already exist
            // here.
            TControl.MoveTime = 1000;
            TControl.Type = TimeControlTypeEnum.MOVE;
            EngineParams.HashTableSizeKB = 1024;
        }
    }
}
