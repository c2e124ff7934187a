/*
 * Describes where a drawable object's lines and triangles sit in shared vertex and index buffers,
 * using the five values DrawIndexedPrimitive needs. A handle bundles up to one such range for each
 * primitive type.
 */
using Microsoft.DirectX.Direct3D;

namespace Dorrilin.orzEngine {
	/*頂点バッファに登録された直線や三角形で構成されたオブジェクトを描画するときに必要となってくる情報を保持する。*/
	public struct DrawIndexedPrimitiveData {

		public readonly int BaseVertexIndex;	//Device.DrawIndexedPrimitiveのベースインデックスに渡す数値。
		public readonly int MinIndex;						//Device.DrawIndexedPrimitiveのminIndexに渡す数値。
		public readonly int NumVertices;					//DeviceDrawIndexedPrimitiveのnumVertexに渡す数値。
		public readonly int StartIndex;						//図形の詳細データが書かれているインデックスが、インデックスバッファの何番目から始まるか。
		public readonly int NumPrimitives;				//Device.DrawIndexedPrimitiveのprimitiveCountに渡す数値。

		/// <summary>
		/// Internal, so only engine code can create these ranges.
		/// </summary>
		internal DrawIndexedPrimitiveData(int baseVertexIndex, int minIndex, int numVertices, int startIndex, int numPrimitives){
			BaseVertexIndex = baseVertexIndex;
			MinIndex = minIndex;
			NumVertices = numVertices;
			StartIndex = startIndex;
			NumPrimitives = numPrimitives;
		}
	}

	/*Engine.regist()系統の関数に引数に渡したGameObject系オブジェクトが描画されるとき、その描画を後から管理するための引き換え券。この引き換え券を使用して、描画するオブジェクトを撤去する。*/
	public class DrawObjectHandle{

		internal readonly DrawIndexedPrimitiveData? LineData;			//直線を構成する頂点データがある場合はデータを表すオブジェクトが格納される。
		internal readonly DrawIndexedPrimitiveData? TriangleData;		//三角形を構成する頂点データがある場合はデータを表すオブジェクトが格納される

		/// <summary>
		/// Either part may be null when the object has no lines or no triangles.
		/// </summary>
		internal DrawObjectHandle(DrawIndexedPrimitiveData? lineData, DrawIndexedPrimitiveData? triangleData){
			LineData = lineData;
			TriangleData = triangleData;
		}
	}

}
