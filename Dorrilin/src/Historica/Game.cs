/*
 * Starts the game and holds its persistent settings. Main first checks that the Direct3DX assembly
 * loads; MainEx then reads command-line flags and hands Game.Play to the engine. Play loads the
 * text parameters and audio, applies the key and pad bindings from Settings, and runs the scene
 * loop, in which each scene's MainLoop yields the scene to run next. When the loop ends, high
 * scores and settings are written back. Settings is a lazily loaded XML singleton that falls back
 * to defaults when its file cannot be opened.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;
using Dorrilin.audio;

using System.Threading;

namespace Dorrilin
{
    namespace Historica
    {
        [XmlRoot("Settings")]
        public class Settings
        {
            /// <summary>
            /// Backing field for Instance; the file is read on first access only.
            /// </summary>
            private static Settings _settings = null;

            [XmlIgnore]
            public static Settings Instance
            {
                get
                {
                    if (_settings == null)
                    {
                        _settings = Create();
                    }
                    return _settings;
                }
            }

            /// <summary>
            /// Relative path, resolved against the current directory, inside a Settings folder.
            /// </summary>
            private static string filename = "Settings\\historica_setting.xml";

            /// <summary>
            /// Saves Instance, which loads it first if nothing has read it yet. Returns false when
            /// the file cannot be created, for example when the Settings folder does not exist.
            /// </summary>
            public static bool Write()
            {
                XmlSerializer xmlS = new XmlSerializer(typeof(Settings));
                FileStream fs = null;

                try
                {
                    fs = new FileStream(filename, FileMode.Create);
                }
                catch (Exception e)
                {
                    return false;
                }

                xmlS.Serialize(fs, Settings.Instance);
                fs.Close();

                return true;
            }

            /// <summary>
            /// Only a failure to open the file falls back to a default Settings. XmlSerializer
            /// fills just the elements present in the file, so any field missing from the XML keeps
            /// its initializer value.
            /// </summary>
            public static Settings Create()
            {
                XmlSerializer xmlS = new XmlSerializer(typeof(Settings));
                FileStream fs = null;

                try
                {
                    fs = new FileStream(filename, FileMode.Open);
                }
                catch (Exception e)
                {
                    return new Settings();
                }
                Settings result;
                using (fs)
                    result = (Settings)xmlS.Deserialize(fs);

                return result;
            }

            /// <summary>
            /// Default pad button indices and keys for the four actions; UpdateInputMappings passes
            /// them to the engine.
            /// </summary>
            public int ButtonShot = 0;
            public int ButtonBarrier = 1;
            public int ButtonNext = 2;
            public int ButtonEscape = 3;

            public Keys KeyShot = Keys.X;
            public Keys KeyBarrier = Keys.Z;
            public Keys KeyNext = Keys.C;
            public Keys KeyEscape = Keys.Escape;

            public bool UseAudio = true;

            /// <summary>
            /// Binds each GameActions value to its pad button and key. Later changes to these
            /// fields take effect only when this method runs again.
            /// </summary>
            public void UpdateInputMappings(Dorrilin.orzEngine.Engine engine)
            {
                engine.UpdatePadMapping((uint)GameActions.Shot, ButtonShot);
                engine.UpdatePadMapping((uint)GameActions.Barrier, ButtonBarrier);
                engine.UpdatePadMapping((uint)GameActions.Next, ButtonNext);
                engine.UpdatePadMapping((uint)GameActions.Escape, ButtonEscape);

                engine.UpdateKeyMapping((uint)GameActions.Shot, KeyShot);
                engine.UpdateKeyMapping((uint)GameActions.Barrier, KeyBarrier);
                engine.UpdateKeyMapping((uint)GameActions.Next, KeyNext);
                engine.UpdateKeyMapping((uint)GameActions.Escape, KeyEscape);
            }
        }

        class Resource
        {
            /// <summary>
            /// Opens the file read-only and lets other readers open it at the same time; the caller
            /// owns the stream and must close it.
            /// </summary>
            internal static Stream GetStream(string fileName)
            {
                return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
        }

        public class Game
        {
            /// <summary>
            /// Sets up shared services in order: the text table, audio bound to the form's window
            /// handle, sound effects and title music, input bindings and the debugger. Only then is
            /// the title scene created.
            /// </summary>
            public void Play(Dorrilin.orzEngine.Engine engine)
            {
                // テキスト行列を読み込む
                TextParam.Read();

                // BGM・SE読み込み
                AudioController.Init(engine.Form.Handle);
                AudioController.LoadSE(@"data\SE\SEdef.txt", @"data\SE\");
                AudioController.LoadBGM("_TITLE_", @"data\BGM\Title.ogg", 1833341, 3965755);

                // 設定を反映
                Settings.Instance.UpdateInputMappings(engine);

                // デバッガを初期化
                Debugger.Instance.Init(engine);

                // ログ
                Debugger.Instance.AddMessage("HISTORICA Started");

                Scene scene = new Title(engine);
                Scene nextScene = scene;

                // Each scene's MainLoop is enumerated until it yields a scene other than itself,
                // and that scene runs next. If the enumeration ends while the last yield was the
                // current scene, or yields nothing, nextScene equals scene and the game ends. For
                // example, Title yielding Title, Title, then X switches to X.
                while (true)
                {
                    scene = nextScene;
                    try
                    {
                        foreach (Scene n in scene.MainLoop())
                        {
                            nextScene = n;
                            if (nextScene != scene) break;
                        }
                    }
                    catch (System.OutOfMemoryException outOfMemory)
                    {
                        // On out-of-memory the current scene is replaced by a GameOver. Setting
                        // scene to null keeps the exit check below from matching, so the loop goes
                        // on to GameOver.
                        scene = null;
                        nextScene = new GameOver(engine, GameOverReason.OutOfMemoryException);
                    }
                    if (nextScene == scene) break;
                }

                // 終了
                HighScore.Write();
                // Saves the current Instance, including any setting changes made during play.
                Settings.Write();
            }

            static void Main(string[] args)
            {
                // Visual styles and text rendering are configured before any form is created.
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                // 常時使用ライブラリ確認
                System.Reflection.AssemblyName direct3DXName = new System.Reflection.AssemblyName(
                    "Microsoft.DirectX.Direct3DX, " +
                    "Version=1.0.2911.0, Culture=neutral, " +
                    "PublicKeyToken=31bf3856ad364e35");

                // If the Direct3DX assembly cannot be loaded by its full name, a warning box tells
                // the user that DirectX for Managed Code failed to load. It asks them to run the
                // bundled runtime installer as administrator, and Main returns without starting
                // the engine.
                try
                {
                    System.Reflection.Assembly.Load(direct3DXName);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show(
                        "DirectX for Managed Code のロードに失敗しました。\n" +
                        "必要なランタイム・ライブラリがインストールされていない可能性があります。\n" +
                        "お手数ですが、同梱のランタイム・ライブラリ・インストーラを管理者権限で実行し、\n" +
                        "必要なライブラリをインストールしてください。",
                        "HISTORICA BOOT CHECK",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                // 本体実行
                Action<string[]> a = MainEx;
                // The call goes through a delegate, which the JIT does not inline, so MainEx and
                // the engine types it uses are only compiled after the load check has passed.
                a(args);
            }

            /// <summary>
            /// Flags are matched case-insensitively, in any order, and unknown ones are ignored; if
            /// both /right and /left appear, the later one wins. Defaults are windowed and
            /// unrotated (Direct).
            /// </summary>
            static void MainEx(string[] args)
            {
                bool windowed = true;
                ScreenRotateMode rotate = ScreenRotateMode.Direct;

                foreach (string s in args)
                {
                    string t = s.ToLower();
                    if (t == "/fullscreen")
                    {
                        windowed = false;
                    }
                    if (t == "/right")
                    {
                        rotate = ScreenRotateMode.Right;
                    }
                    if (t == "/left")
                    {
                        rotate = ScreenRotateMode.Left;
                    }
                    if (t == "/demo")
                    {
                        GameHelper.IsDemoMode = true;
                    }
                    if (t == "/debug")
                    {
                        Debugger.Instance.DebugEnabled = true;
                    }
                }

                // Runs the engine with Play as its entry point; Play receives the engine instance.
                Dorrilin.orzEngine.Engine.Run(new EntryPoint(new Game().Play), windowed, rotate);
            }
        }
    }
}
