/*
 * Holds one stage definition read from XML by XmlSerializer, along with the spawn list, frame
 * limit and BGM derived from it. Create picks the file for a difficulty level, deserializes it,
 * sets Limit and DirName, then calls Construct. Construct expands each AppearPattern into
 * ConstructedPattern entries and loads the normal and reverse BGM from DirName. MaxScore is
 * computed on first read from Constructed, so it depends on Construct having run. The nested types
 * mirror the XML layout: Range, AppearPattern and EnemyPattern for spawns, BGMInfo and StepInfo
 * for music and timing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Dorrilin.Historica.Enemies;
using Microsoft.DirectX;

namespace Dorrilin.Historica
{
    /// <summary>
    /// < ステージ、敵定義XMLルートエントリ > 
    /// </summary>
    [XmlRoot("Stage")]
    public class StageDef
    {
        /// <summary>
        /// ロード元ディレクトリ名。シリアライザでは初期化されません。
        /// </summary>
        [XmlIgnore]
        public string DirName;

        /// <summary>
        /// ステージの名前
        /// </summary>
        [XmlAttribute]
        public string name;

        /// <summary>
        /// ステージ定義XMLのバージョン。互換性のため、必ず入れること。
        /// </summary>
        [XmlAttribute]
        public float version;


        /// <summary>
        /// < ステージBGM情報 > 
        /// </summary>
        public BGMInfo BGM;

        /// <summary>
        /// < ステージ経過時間情報 > 
        /// </summary>
        public StepInfo Step;

        /// <summary>
        /// ゲーム終了までに有効な最大フレーム
        /// </summary>
        [XmlIgnore]
        public int Limit;

        /// <summary>
        /// < ステージが終わるまでにかかるフレーム > 
        /// </summary>
        [XmlIgnore]
        public int TotalFrame
        {
            // Stage length in frames, e.g. total 100 steps at interval 60 gives 6000.
            get { return Step.total * Step.interval; }
        }

        /// <summary>
        /// < 最大スコア。要はステージがクリアされたときに手に入る総スコア > 
        /// </summary>
        [XmlIgnore]
        private int maxScore;
        [XmlIgnore]
        public int MaxScore
        {
            get
            {
                // The sum is cached once it is nonzero; a stage whose sum is 0 recomputes it on
                // every read.
                if (maxScore != 0) { return maxScore; }
                maxScore = 0;
                // One Enemy record is reused. For each entry its Type is set and CallbackConstruct
                // runs, then the Score of the helper registered for that type is added unless that
                // helper is unbreakable.
                Enemy enemy = new Enemy();
                foreach (ConstructedPattern cp in Constructed)
                {
                    enemy.Type = cp.type;
                    EnemyDispatcher.CallbackConstruct(ref enemy);
                    if (!EnemyDispatcher.EnemyHelpers[cp.type].IsUnbreakable)
                        maxScore += EnemyDispatcher.EnemyHelpers[cp.type].Score;
                }
                return maxScore;
            }
        }

        /// <summary>
        /// < XMLに記述されたEnemyPatternをConstructedに置き換えます。> 
        /// </summary>
        public void Construct()
        {
            ConstructedPattern cp;
			Vector2 apr;

            // Only the from end of each range sets the spawn point.
            foreach (AppearPattern ap in Pattern.Original)
            {
                cp = new ConstructedPattern();
                cp.type = (EnemyType)ap.type;
                apr = new Vector2(ap.Xrange.from, ap.Yrange.from);

				// 個数指定があれば位置の配順を同一、なければ単に一つだけ設置
				int max = ap.num == 0 ? 1 : ap.num;
				// num is 0 only when it was never set, since its setter turns values below 1 into
				// 1, so a pattern without num still yields one spawn.
				for (int i = 0; i < max; i++)
				{
					apr.X = ap.Xrange.from;
					apr.Y = ap.Yrange.from;
                    cp.appear = apr;
                    cp.direction = ap.direction;
                    // ConstructedPattern is a struct, so Add stores a copy and reusing cp does not
                    // alter earlier entries. Construct never clears Constructed, so a second call
                    // appends duplicates.
                    Constructed.Add(cp);
                }
            }
			// BGMを読込
			Dorrilin.audio.AudioController.LoadBGM(name, this.DirName + "\\" + BGM.Normal, 0, BGM.Sample.total);
			// The normal track was registered under the stage name. The reverse one is keyed name
			// + "_REV" and gets half of Sample.total by integer division, e.g. 44101 becomes
			// 22050.
			Dorrilin.audio.AudioController.LoadBGM(name + "_REV", this.DirName + "\\" + BGM.Reverse, 0, BGM.Sample.total / 2);
        }

        /// <summary>
        /// 指定ディレクトリから難易度に応じたステージ定義XMLを読み込みます。
        /// </summary>
        public static StageDef Create(string dirname, int level)
        {
			string[] levelName = new string[] {"basic", "senior", "advanced" };

            XmlSerializer serialorzer = new XmlSerializer(typeof(StageDef));
            FileStream fs;
            try
            {
				// The level indexes levelName, so 0, 1 and 2 open StageDef_basic.xml,
				// StageDef_senior.xml and StageDef_advanced.xml under dirname. Any other level, or
				// a file that cannot be opened, returns null.
				fs = new FileStream(dirname + "\\StageDef_" + levelName[level] + ".xml", FileMode.Open);
            }
            catch (Exception)
            {
                return null;
            }

            // A deserialize failure throws; using closes fs either way.
            StageDef sd;
            using (fs)
                sd = (StageDef)serialorzer.Deserialize(fs);
			
			// 最大フレーム
            sd.Limit = (int)(sd.TotalFrame * 1.5f);
            // Limit is 1.5 times TotalFrame, truncated, e.g. 6000 gives 9000. DirName must be set
            // before Construct, which builds the BGM paths from it.
            sd.DirName = dirname;

            sd.Construct();

            return sd;
        }

        /// <summary>
        /// < System::Diagnostics::Debugでコンパイルしているときのみ > 
        ///  読み込んだステージ定義のすべての敵出現パターンを出力する
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void DumpAllEnemies()
        {
            foreach (ConstructedPattern cp in Constructed)
            {
            }
        }

        /// <summary>
        /// < System::Diagnostics::Debugでコンパイルしているときのみ > 
        /// テスト書き込みしてデバッグするだけです。
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void TestWrite()
        {
            // Adds an empty AppearPattern to this stage before writing it to TestOut.xml in the
            // working directory. Calls to this method exist only in DEBUG builds.
            this.Pattern.Original.Add(new AppearPattern());
            XmlSerializer serialorzer = new XmlSerializer(typeof(StageDef));
            FileStream fs;
            try
            {
                fs = new FileStream("TestOut.xml", FileMode.Create);
            }
            catch (Exception)
            {
                return;
            }
            serialorzer.Serialize(fs, this);
            fs.Close();
        }


        /// <summary>
        /// < 敵の出現パターンを定義する独自の構造です。> 
        /// </summary>
        [XmlIgnore]
        public List<ConstructedPattern> Constructed = new List<ConstructedPattern>();

        /// <summary>
        /// < 登録されている敵の出現パターン > 
        /// </summary>
        [XmlElement("EnemyPattern")]
        public EnemyPattern Pattern = new EnemyPattern();


        /// <summary>
        /// ステージ内の値を一定の範囲に保つ構造
        /// </summary>
        public struct Range<T>
        {
            /// <summary>
            /// ランダム有効必須
            /// </summary>
            [XmlAttribute]
            public T from;

            /// <summary>
            /// ランダム有効必須
            /// </summary>
            [XmlAttribute]
            public T to;

            /// <summary>
            /// 敵呼び出しの順番をランダムにしない。
            /// </summary>
            [XmlAttribute]
            public bool sequential;

            private float _divergence;
            /// <summary>
            /// < 分散度数 > 
            /// 0～1の範囲に制限される。
            /// </summary>
            [XmlAttribute]
            public float divergence
            {
                get { return _divergence; }
                // Values outside 0 to 1 are held to that range, e.g. 1.5 is stored as 1.
                set { _divergence = Util.InRange(0.0f, value, 1.0f); }
            }

            /// <summary>
            /// fromとtoにそれぞれ代入
            /// </summary>
            /// <param name="from"></param>
            /// <param name="to"></param>
            public Range(T from, T to)
            {
                // A struct constructor must assign every field, so sequential and the backing
                // divergence field are set explicitly.
                this.from = from;
                this.to = to;
                this.sequential = false;
                _divergence = 0.0f;
            }
        }

        /// <summary>
        /// 敵、ワープホール。ただし、定義データの受け取り用です。
        /// </summary>
        public class AppearPattern
        {
            private int _num;

            /// <summary>
            /// 出現させる敵の数
            /// </summary>
            [XmlAttribute]
            public int num
            {
                get { return _num; }
                // Values of 0 or less become 1, e.g. -3 reads back as 1.
                set { _num = value <= 0 ? 1 : value; }
            }

            [XmlAttribute]
            public float direction;

            // 属性で指定された場合は範囲を単一の値で上書きします。
            [XmlAttribute]
            public float y { get { return 0.0f; } set { _Yrange = new Range<float>(value, value); } }
            /// <summary>
            /// Like y above, reading returns 0, and writing replaces the whole range with from and
            /// to both set to the value, e.g. x=300 gives an Xrange of 300 to 300.
            /// </summary>
            [XmlAttribute]
            public float x { get { return 0.0f; } set { _Xrange = new Range<float>(value, value); } }

            [XmlElement]
            public Range<float> Xrange
            {
                get { return _Xrange; }
                set { _Xrange = value; }
            }
            [XmlElement]
            public Range<float> Yrange
            {
                get { return _Yrange; }
                set { _Yrange = value; }
            }

            [XmlAttribute]
            public int type;

            /// <summary>
            /// < 出現範囲の既定値 > 
            /// </summary>
            private Range<float> _Xrange = new Range<float>(0.0f, 1200.0f);
            /// <summary>
            /// Unless the XML says otherwise, X ranges from 0 to 1200 and Y is fixed at -50, so
            /// Construct places a default spawn at (0, -50).
            /// </summary>
            private Range<float> _Yrange = new Range<float>(-50.0f, -50.0f);
        }

        /// <summary>
        /// ステージ内の出現される敵のパターンを保持するXML用の構造体。
        /// </summary>
        public class EnemyPattern
        {
            /// <summary>
            /// Each Pattern element inside EnemyPattern becomes one AppearPattern, in file order.
            /// </summary>
            [XmlElement("Pattern")]
            public List<StageDef.AppearPattern> Original = new List<StageDef.AppearPattern>();
        }

        /// <summary>
        /// < ステージで使われるBGMの情報 > 
        /// </summary>
        public struct BGMInfo
        {
            /// <summary>
            /// < ステージが正常に動いているときに鳴るBGM > 
            /// "bgm/"ディレクトリの以下から。
            /// </summary>
            public string Normal;

            /// <summary>
            /// < ステージを反転してるときに鳴るBGM > 
            /// "bgm/"ディレクトリの以下から。
            /// </summary>
            public string Reverse;

            /// <summary>
            /// < BGMの開始終了地点情報 > 
            /// </summary>
            public _Sample Sample;
            /// <summary>
            /// Construct passes total whole to the normal BGM and halved to the reverse one.
            /// </summary>
            public struct _Sample
            {
                /// <summary>
                /// < 再生されるサンプルの合計 > 
                /// 読み込んだファイルのサンプル長とインターバル長から計算してもいいが面倒なので追加した。
                /// </summary>
                [XmlAttribute]
                public int total;

                /// <summary>
                /// BGM反転要求受付のインターバル
                /// </summary>
                [XmlAttribute]
                public int interval;

                /// <summary>
                /// 最初からBGMが反転していたときはここをtrueに。
                /// よほどへんな曲でない限りfalseにしましょう。
                /// </summary>
                [XmlAttribute]
                public int initial;
            };
        };

        /// <summary>
        /// < ステージの経過状況を表す > 
        /// </summary>
        public struct StepInfo
        {
            /// <summary>
            /// < ステージ終了まで > 
            /// </summary>
            [XmlAttribute]
            public int total;

            /// <summary>
            /// < ステージの段階の間隔時間 > 
            /// </summary>
            [XmlAttribute]
            public int interval;

            /// <summary>
            /// < ステージの開始地点情報 > 
            /// </summary>
            [XmlAttribute]
            public int initial;
        };

        /// <summary>
        /// One expanded spawn produced by Construct, with enemy type, spawn point and direction.
        /// </summary>
        public struct ConstructedPattern
        {
			/// <summary>
			/// 敵の型
			/// </summary>
            public EnemyType type;
            
			/// <summary>
			/// 登場座標
			/// </summary>
			public Vector2 appear;
            
			/// <summary>
			/// 進行方向
			/// </summary>
			public float direction;
        };
    };
};
