/*
 * Loads the stage list from data\Stages\Stages.xml with XmlSerializer into one lazily created
 * shared instance. It also keeps a stage cursor and a level cursor for stage selection. Next and
 * Prev wrap the stage cursor around the list, then raise the level to one the new stage allows.
 * LevelUp and LevelDown step the level cyclically until Available is true. Each Stage's basic,
 * senior and advanced flags say which levels it offers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Dorrilin.Historica
{
    /// <summary>
    /// Stages.xmlの内容
    /// </summary>
    [XmlRoot("Stages")]
    public class Stages
    {
        private static Stages _stages = null;

        /// <summary>
        /// ステージ情報
        /// </summary>
        public class Stage
        {
            [XmlAttribute]
            public string name = ""; //<ステージの名前
            [XmlAttribute]
            public string dir  = ""; //<ファイルが収録されているディレクトリのパス
            [XmlAttribute]
            public bool basic = false; //< 初級
            [XmlAttribute]
            public bool senior = false; //< 中級
            [XmlAttribute]
            public bool advanced = false;    //< 上級

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public Stage() {}
        }

		/// <summary>
		/// ステージ一覧
		/// </summary>
        [XmlElement("Stage")]
        public List<Stage> Index = new List<Stage>();

		/// <summary>
		/// カーソル位置のステージを取得
		/// </summary>
        [XmlIgnore]
		public Stage Current
		{
			get
			{
				// An out-of-range cursor yields a fresh Stage with every level flag false instead
				// of throwing.
				if (StageCursor < Index.Count && StageCursor >= 0)
				{
					return Index[StageCursor];
				}
				else
				{
					return new Stage();
				}
			}
		}

		/// <summary>
		/// ステージのカーソル
		/// </summary>
		private int _stageCursor = 0;

		/// <summary>
		///  ステージのインデックス
		/// </summary>
		[XmlIgnore]
		public int StageCursor
		{
			get { return _stageCursor; }
			set { _stageCursor = value; }
		}

		/// <summary>
		/// レベル（LevelCursorの値）
		/// </summary>
		public enum Level { basic, senior, advanced }

		/// <summary>
		/// レベルのインデックス  0 -> 初級,  1 -> 中級, 2 -> 上級
		/// </summary>
		private int _levelCursor = (int)Level.senior;
		public int LevelCursor { get { return _levelCursor; } set { _levelCursor = value; } }

		/// <summary>
		/// シングルトンインスタンスの取得
		/// </summary>
		[XmlIgnore]
		public static Stages Instance
		{
			get
			{
				if (_stages == null)
				{
					// If Create returns null because the file couldn't be opened, _stages stays
					// null and the next access tries to load again.
					_stages = Create();
				}

				return _stages;
			}
		}
		
		/// <summary>
		/// Stages.xmlを読み込んでインスタンスを作成
		/// </summary>
		/// <returns>読み込んだインスタンス（開けなければnull）</returns>
		public static Stages Create()
		{
			XmlSerializer xs = new XmlSerializer(typeof(Stages));
			FileStream fs;
			
			try
			{
				// Only opening the file is caught. An error while deserializing still propagates
				// out of Create.
				fs  = new FileStream(@"data\Stages\Stages.xml", FileMode.Open);
			}
			catch (Exception)
			{
				return null;
			}
			
			Stages sts;
			using (fs)
				sts = (Stages)xs.Deserialize(fs);

			return sts;
		}

		/// <summary>
		/// 前のステージへカーソルを移動します
		/// </summary>
		public void Prev()
		{
			// Adding Count before subtracting keeps the value non-negative: with 4 stages, cursor
			// 0 moves to 3. An empty Index throws DivideByZeroException here and in Next.
			_stageCursor = (_stageCursor + Index.Count - 1) % Index.Count;

			if (!Available())
				LevelUp();
		}
		
		/// <summary>
		/// 次のステージへカーソルを移動します
		/// </summary>
		public void Next()
		{
			_stageCursor = (_stageCursor + 1) % Index.Count;

			if (!Available())
				LevelUp();
		}

		/// <summary>
		/// 当ステージ，当レベルが選択可能かどうかを取得します
		/// </summary>
		public bool Available()
		{
			switch (_levelCursor)
			{
			case (int)Level.basic:
				return Current.basic;

			case (int)Level.advanced:
				return Current.advanced;

			// Any level value other than basic (0) and advanced (2) is checked against senior.
			default:
				return Current.senior;
			}
		}

		/// <summary>
		/// 選択可能なレベルまで上昇
		/// </summary>
		public void LevelUp()
		{
			do
			{
				// Steps basic → senior → advanced → basic until Available is true, so the current
				// stage must enable at least one level.
				_levelCursor = (_levelCursor + 1) % 3;
			} while (!Available());
		}

		/// <summary>
		/// 選択可能なレベルまで下降
		/// </summary>
		public void LevelDown()
		{
			do
			{
				// Adding 2 modulo 3 steps down cyclically: senior → basic → advanced.
				_levelCursor = (_levelCursor + 2) % 3;
			} while (!Available());
		}
	}
}
