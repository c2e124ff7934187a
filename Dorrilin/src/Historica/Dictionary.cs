//----------------------------------------------------------------------
// 辞書クラス[Dictionary.cs]
//----------------------------------------------------------------------
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml.Schema;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dorrilin.Historica
{
    /// <summary>
    /// Direct3DのColorValueを格納するためのクラスです
    /// </summary>
    [XmlRoot("ColorValue")]  // ルート要素タグを付けないとダメらしい
    public class SerializableColorValue
    {
        /// <summary>
        /// Each colour is stored as one ColorValue element with four attributes, for example
        /// &lt;ColorValue r="1" g="0.5" b="0" a="1" /&gt;; the floats are written and parsed in XML
        /// number format, with "." as the decimal point.
        /// </summary>
        [XmlAttribute("r")]
        public float Red;
        [XmlAttribute("g")]
        public float Green;
        [XmlAttribute("b")]
        public float Blue;
        [XmlAttribute("a")]
        public float Alpha;

        /// <summary>
        /// XmlSerializer needs a public constructor with no parameters to rebuild the object.
        /// </summary>
        public SerializableColorValue()
        {
            // XmlSerializer calls this constructor before setting the attributes it finds, so an
            // attribute missing from the file leaves that component at 0.
            Red = 0.0f;
            Green = 0.0f;
            Blue = 0.0f;
            Alpha = 0.0f;
        }

        /// <summary>
        /// WriteXml wraps a Direct3D colour through this constructor just before serialising it.
        /// </summary>
        public SerializableColorValue(ColorValue orig)
        {
            Red = orig.Red;
            Green = orig.Green;
            Blue = orig.Blue;
            Alpha = orig.Alpha;
        }

        /// <summary>
        /// ReadXml calls this after Deserialize, so the dictionary holds the Direct3D struct, not
        /// this wrapper.
        /// </summary>
        public ColorValue GetValue()
        {
            return new ColorValue(Red, Green, Blue, Alpha);
        }
    }
    /// <summary>
    /// Direct3DのVector2を格納するためのクラスです
    /// </summary>
    [XmlRoot("Vector2")]  // ルート要素タグを付けないとダメらしい
    public class SerializableVector2
    {
        /// <summary>
        /// A Vector2 is written as &lt;Vector2 x="..." y="..." /&gt;, nested inside its value
        /// element.
        /// </summary>
        [XmlAttribute("x")]
        public float X;
        [XmlAttribute("y")]
        public float Y;

        public SerializableVector2()
        {
            X = 0.0f;
            Y = 0.0f;
        }

        /// <summary>
        /// Copies both components so WriteXml can serialise the struct through this class.
        /// </summary>
        public SerializableVector2(Vector2 orig)
        {
            X = orig.X;
            Y = orig.Y;
        }

        public Vector2 GetValue()
        {
            return new Vector2(X, Y);
        }
    }
    /// <summary>
    /// Direct3DのVector3を格納するためのクラスです
    /// </summary>
    [XmlRoot("Vector3")]  // ルート要素タグを付けないとダメらしい
    public class SerializableVector3
    {
        /// <summary>
        /// A Vector3 is written as &lt;Vector3 x="..." y="..." z="..." /&gt;, nested inside its
        /// value element.
        /// </summary>
        [XmlAttribute("x")]
        public float X;
        [XmlAttribute("y")]
        public float Y;
        [XmlAttribute("z")]
        public float Z;

        public SerializableVector3()
        {
            X = 0.0f;
            Y = 0.0f;
            Z = 0.0f;
        }

        public SerializableVector3(Vector3 orig)
        {
            X = orig.X;
            Y = orig.Y;
            Z = orig.Z;
        }

         /// <summary>
         /// Builds a new Vector3 from the three stored fields; ReadXml stores this value rather
         /// than the wrapper.
         /// </summary>
         public Vector3 GetValue()
        {
            return new Vector3(X, Y, Z);
        }
    }
    /// <summary>
    /// キーと値のセットを格納するクラスです。
    /// このクラスは動的にオブジェクトを変更できる皆伝の秘密
    /// ゲーム側オブジェクトが使用するとオールマイティに使用できます。
    /// </summary>
    public class SerializableDictionary : Dictionary<string, object>, IXmlSerializable
    {
        /// <summary>
        /// Returning null is what IXmlSerializable expects when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// テキストデータを読み込んでオブジェクトを生成する
        /// </summary>
        /// <param name="reader">XMLファイルを開いたReader</param>
        public void ReadXml(XmlReader reader)
        {
            // 型のシリアライザをあらかじめ作っておく
            XmlSerializer colorSz = new XmlSerializer(typeof(SerializableColorValue));
            // New serializers are built on every call.
            XmlSerializer vector2Sz = new XmlSerializer(typeof(SerializableVector2));
            XmlSerializer vector3Sz = new XmlSerializer(typeof(SerializableVector3));
            // objSz handles every type name the switch does not list; the XmlSerializer for object
            // uses its own root element (anyType) rather than the short type name.
            XmlSerializer objSz = new XmlSerializer(typeof(object));
            // <textparam/>ならスルー
            bool empty = reader.IsEmptyElement;
            // IsEmptyElement must be read before this Read, because after it the reader is on the
            // next node and the property no longer describes the outer element.
            reader.Read();
            // An empty outer element adds nothing, and the reader has already moved past it.
            if (empty) return;
            // ルート要素スキップ
            reader.ReadStartElement("TextParam");
            // 終了タグでない限りは
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // value要素に読み込みがあるまでは
                if (!reader.IsStartElement("value") && !reader.ReadToFollowing("value")) { return; }

                // <value name=”InitRot” type=”single”>-0.5f</value>
                string name = reader.GetAttribute("name");
                // The type names match those written by WriteXml, plus lower-case C# aliases for
                // hand-edited files.
                string type = reader.GetAttribute("type");
                // Every branch sets val before it is added under name. Nothing is cleared first,
                // so a name already in the dictionary, for example from an earlier ReadXml call,
                // makes Add throw ArgumentException.
                object val;

                // Matching is case-sensitive, and a value element with no type attribute gives
                // null, which falls to the default branch.
                switch (type)
                {
                    case "string":
                    case "String":
                        // 文字列
                        val = reader.ReadElementContentAsString();
                        break;
                    case "int":
                    case "Int32":
                        // 整数値
                        val = reader.ReadElementContentAsInt();
                        break;
                    case "float":
                    case "Single":
                        // 小数値
                        val = reader.ReadElementContentAsFloat();
                        break;
                    case "ColorValue":
                        // Color値
                        reader.Read();
                        SerializableColorValue col = (SerializableColorValue)colorSz.Deserialize(reader);
                        reader.ReadEndElement();
                        // GetValue turns the wrapper back into the Direct3D struct before the
                        // value is stored.
                        val = col.GetValue();
                        break;
                    case "Vector2":
                        // Vector2
                        reader.Read();
                        SerializableVector2 v2 = (SerializableVector2)vector2Sz.Deserialize(reader);
                        reader.ReadEndElement();
                        val = v2.GetValue();
                        break;
                    case "Vector3":
                        // Vector3
                        reader.Read();
                        SerializableVector3 v3 = (SerializableVector3)vector3Sz.Deserialize(reader);
                        reader.ReadEndElement();
                        val = v3.GetValue();
                        break;
                    default:
                        // あとは賭けてみる
                        reader.Read();
                        val = objSz.Deserialize(reader);
                        reader.ReadEndElement();
                        break;
                }
                // 辞書に登録
                this.Add(name, val);
            }
        }

        /// <summary>
        /// オブジェクトをテキストデータを出力する
        /// </summary>
        /// <param name="writer">XMLを書き込むWriter</param>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer colorSz = new XmlSerializer(typeof(SerializableColorValue));
            XmlSerializer vector2Sz = new XmlSerializer(typeof(SerializableVector2));
            XmlSerializer vector3Sz = new XmlSerializer(typeof(SerializableVector3));
            XmlSerializer objSz = new XmlSerializer(typeof(object));
            // ルート要素書き込み
            writer.WriteStartDocument();
            // This TextParam element is the one ReadXml expects, through ReadStartElement, after
            // it steps past the outer element.
            writer.WriteStartElement("TextParam");
            // 登録されているオブジェクトをシリアライズして書き込む
            foreach (string key in this.Keys)
            {
                // Each entry becomes one value element; ReadXml reads its name and type attributes
                // back with GetAttribute.
                writer.WriteStartElement("value");
                writer.WriteAttributeString("name", key); // 名前
                // 保存する場合には、型名も書いておく
                object target = this[key];
                // Type.Name is written without a namespace, so ReadXml can only tell types apart
                // by that short name.
                writer.WriteAttributeString("type", null, target.GetType().Name);
                // Boxed values report their runtime type. For example, a float gives "Single" and
                // an int gives "Int32", which are the exact names ReadXml's cases accept.
                switch (target.GetType().Name)
                {
                    case "String":
                    case "Int32":
                    case "Single":
                        // WriteValue writes a float with XmlConvert, as ReadElementContentAsFloat reads it.
                        writer.WriteValue(target);      // 値を文字列で
                        break;
                    case "ColorValue":
                        // Colours and vectors are wrapped in their Serializable classes because
                        // XmlSerializer cannot map the Direct3D structs by itself.
                        colorSz.Serialize(writer, new SerializableColorValue((ColorValue)target));
                        break;
                    case "Vector2":
                        // Produces <value name="..." type="Vector2"><Vector2 x=".." y=".."
                        // /></value>, which matches what the Vector2 branch in ReadXml reads.
                        vector2Sz.Serialize(writer, new SerializableVector2((Vector2)target));
                        break;
                    case "Vector3":
                        vector3Sz.Serialize(writer, new SerializableVector3((Vector3)target));
                        break;
                    default:
                        // A null value fails before this point, because GetType is called on it
                        // above.
                        objSz.Serialize(writer, target);       // シリアライズして
                        break;
                }
                // Closes the value element, so each entry is a separate sibling inside TextParam.
                writer.WriteEndElement();
            }
            // 終了
            writer.WriteEndElement();
            // WriteEndDocument also closes any elements that are still open.
            writer.WriteEndDocument();
        }
    }
}
