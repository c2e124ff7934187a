using System.Xml.Serialization;
using System.IO;
using System.Xml;
using Microsoft.DirectX.Direct3D;
namespace Dorrilin.Historica
{
	/// <summary>
	/// Process-wide dictionary of tuning values keyed by name, read from and written to
	/// data\textvalue.xml.
	/// </summary>
	public class TextParam : SerializableDictionary
	{
		[XmlIgnore]
		public static TextParam Instance
		{
			get
			{
				if (_textparam == null)
				{
					_textparam = new TextParam();
				}
				return _textparam;
			}
		}
		private static TextParam _textparam = null;

		/// <summary>TEST用</summary>
		public static void TestInput()
		{
			TextParam.Instance.Add( "colortest", new ColorValue( 1, 0, 0, 1 ) );
		}
		/// <summary>パラメータを取得する</summary>
		/// <typeparam name="T">読み込んだ型</typeparam>
		/// <param name="paramName">パラメータの名前</param>
		/// <returns>値</returns>
		public static T Get<T>( string paramName )
		{
			// T must match the stored value's type exactly; a stored int read as float throws
			// InvalidCastException.
			return (T) Instance[paramName];
		}
		// パラメータを書き込む
		public static bool Write()
		{
			//データファイル取得専用FileStream生成
			FileStream fs;
			try
			{
				// FileMode.Create truncates an existing file. Only the open is guarded; errors
				// while writing XML propagate after the file is closed.
				fs = new FileStream( filename, FileMode.Create );
			}
			catch( System.Exception )
			{
				//ファイルが開けない時は何もしない
				return false;
			}
			//XmlReader と XmlWriter は抽象クラスで、直接インスタンスを
			//作成することはできない。Createメソッドを使う。
			XmlWriter xw = XmlWriter.Create( fs );
			try
			{
				//Xml形式出力
				Instance.WriteXml( xw );

				//実行
				xw.Flush();
				fs.Flush();
			}
			finally
			{
				//ファイル閉じる
				fs.Close();
			}

			return true;
		}
		//XmlDictionaryの値を読み込む
		public static bool Read()
		{
			//データファイル取得専用FileStream生成
			FileStream fs;
			try
			{
				// A missing file makes Read return false without touching the stored values.
				fs = new FileStream( filename, FileMode.Open );
			}
			catch( System.Exception )
			{
				//ファイルが開けない時は何もしない
				return false;
			}

			//データを入れる
			XmlReader xr = XmlReader.Create( fs );
			try
			{
				Instance.ReadXml( xr );
			}
			finally
			{
				//ファイル閉じる
				fs.Close();
			}
			return true;
		}
		/// <summary>ファイル名</summary>
		static readonly string filename = @"data\textvalue.xml";


	}
}
