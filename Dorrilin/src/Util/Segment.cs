using System;

namespace Dorrilin.Util
{
	/// <summary>
	/// 4 つの値をひとまとめにしたデータ構造です
	/// </summary>
	/// <typeparam name="T">データの型</typeparam>
	public struct Segment<T> : IEquatable<Segment<T>> where T : new()
	{
		#region メンバ変数

		/// <summary>
		/// 1 番目の値
		/// </summary>
		public T a0;

		/// <summary>
		/// 2 番目の値
		/// </summary>
		public T a1;

		/// <summary>
		/// 3 番目の値
		/// </summary>
		public T a2;

		/// <summary>
		/// 4 番目の値
		/// </summary>
		public T a3;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// Segment 構造体クラスの新しいインスタンスを初期化します
		/// </summary>
		/// <param name="_a0">第 1 引数</param>
		/// <param name="_a1">第 2 引数</param>
		/// <param name="_a2">第 3 引数</param>
		/// <param name="_a3">第 4 引数</param>
		public Segment(T _a0, T _a1, T _a2, T _a3)
		{
			this.a0 = _a0;
			this.a1 = _a1;
			this.a2 = _a2;
			this.a3 = _a3;
		}

		#endregion

		#region インスタンスメソッド

		#region 多重定義のオーバーライド

		#region public 演算子

		#region public bool operator !=(Segment<T>, Segment<T>) 演算子

		#region 説明
		/// <summary>
		/// 2 つの値を比較したときに等しくないかどうかを返します
		/// </summary>
		/// <param name="segment1">左辺</param>
		/// <param name="segment2">右辺</param>
		/// <returns>指定された 2 つの値が等しくない場合は TRUE、等しい場合 は FALSE</returns>
		#endregion

		/// <summary>
		/// 2 つの値を比較したときに等しくないかどうかを返します
		/// </summary>
		/// <param name="segment1">左辺</param>
		/// <param name="segment2">右辺</param>
		/// <returns>指定された 2 つの値が等しくない場合は TRUE、等しい場合 は FALSE</returns>
		public static bool operator !=(Segment<T> segment1, Segment<T> segment2)
		{
			// Defined through Equals so that == and != can never disagree with each other or with
			// Equals.
			return (segment1.Equals(segment2) == false);
		}

		#endregion

		#region public bool operator ==(Segment<T>, Segment<T>) 演算子

		#region 説明
		/// <overloads>Equals メソッドを比較します</overloads>
		/// <summary>
		/// 2 つの値を比較したときに等しいかどうかを返します
		/// </summary>
		/// <param name="segment1">左辺</param>
		/// <param name="segment2">右辺</param>
		/// <returns>指定された 2 つの値が等しい場合は TRUE、等しくない場合は FALSE</returns>
		#endregion

		/// <summary>
		/// 2 つの値を比較したときに等しいかどうかを返します
		/// </summary>
		/// <param name="segment1">左辺</param>
		/// <param name="segment2">右辺</param>
		/// <returns>指定された 2 つの値が等しい場合は TRUE、等しくない場合は FALSE</returns>
		public static bool operator ==(Segment<T> segment1, Segment<T> segment2)
		{
			return (segment1.Equals(segment2));
		}

		#endregion

		#endregion

		#region 比較

		#region public bool Equals(Segment<T>)

		#region 説明
		/// <summary>
		/// 現在のインスタンスが、指定したオブジェクトまたは値と等価かどうかを 示す値を返します
		/// </summary>
		/// <param name="segment">比較するオブジェクト</param>
		/// <returns>指定したオブジェクトが等価の場合は TRUE、等価でない場合 は FALSE</returns>
		/// <seealso cref="System.Object.Equals(object)"/>
		#endregion

		/// <summary>
		/// 現在のインスタンスが、指定したオブジェクトまたは値と等価かどうかを 示す値を返します
		/// </summary>
		/// <param name="segment">比較するオブジェクト</param>
		/// <returns>指定したオブジェクトが等価の場合は TRUE、等価でない場合 は FALSE</returns>
		/// <seealso cref="System.Object.Equals(object)"/>
		public bool Equals(Segment<T> segment)
		{
			#region 4 つの値を比較

			// object.Equals treats two null values as equal and a null against a non-null as
			// unequal, so this comparison never throws on null fields.
			if (object.Equals(this.a0, segment.a0) == false)
			{
				// Stops at the first mismatch, so later fields are not compared.
				return false;
			}

			if (object.Equals(this.a1, segment.a1) == false)
			{
				return false;
			}

			if (object.Equals(this.a2, segment.a2) == false)
			{
				return false;
			}

			if (object.Equals(this.a3, segment.a3) == false)
			{
				return false;
			}

			#endregion

			return true;
		}

		#endregion

		#region public override bool Equals(object)

		#region 説明
		/// <summary>
		/// 指定したオブジェクトが Segment クラスのインスタンスと等しいかを 検査します
		/// </summary>
		/// <param name="obj">比較するオブジェクト</param>
		/// <returns>指定したオブジェクトが Segment クラスのインスタンス の場合は TRUE、Segment クラスのインスタンスでない場合は FALSE</returns>
		/// <seealso cref="O:System.Object.Equals"/>
		#endregion

		/// <summary>
		/// 指定したオブジェクトが Segment クラスのインスタンスと等しいかを 検査します
		/// </summary>
		/// <param name="obj">比較するオブジェクト</param>
		/// <returns>指定したオブジェクトが Segment クラスのインスタンス の場合は TRUE、Segment クラスのインスタンスでない場合は FALSE</returns>
		/// <seealso cref="O:System.Object.Equals"/>
		public override bool Equals(object obj)
		{
			// A null or any other type, including a Segment with a different T, fails this test;
			// checking before the cast avoids an InvalidCastException.
			if ((obj is Segment<T>) == false)
			{
				return false;
			}

			// Unboxes a copy and reuses the field-by-field comparison, so both Equals overloads
			// always agree.
			return this.Equals((Segment<T>)obj);
		}

		#endregion

		#endregion

		#region ハッシュ値

		#region public override int GetHashCode()

		#region 説明
		/// <summary>
		/// Segment 型のインスタンスと互換性のある比較や並べ替えのためのハッ シュ値を取得します
		/// </summary>
		/// <returns>Segment 型のインスタンスと互換性のある比較や並べ替えの ためのハッシュ値</returns>
		/// <seealso cref="O:System.Object.GetHashCode"/>
		#endregion

		/// <summary>
		/// Segment 型のインスタンスと互換性のある比較や並べ替えのためのハッ シュ値を取得します
		/// </summary>
		/// <returns>Segment 型のインスタンスと互換性のある比較や並べ替えの ためのハッシュ値</returns>
		/// <seealso cref="O:System.Object.GetHashCode"/>
		public override int GetHashCode()
		{
			int hashCode;

			// Combines the four hashes in field order, so swapping values changes the result:
			// hashes 1, 2, 3, 4 give ((1*29+2)*29+3)*29+4 = 26162. Overflow wraps around unless
			// the build enables checked arithmetic. A null field hashes as 0, as Equals allows it.
			hashCode = this.a0 == null ? 0 : this.a0.GetHashCode();
			hashCode = 29 * hashCode + (this.a1 == null ? 0 : this.a1.GetHashCode());
			hashCode = 29 * hashCode + (this.a2 == null ? 0 : this.a2.GetHashCode());
			hashCode = 29 * hashCode + (this.a3 == null ? 0 : this.a3.GetHashCode());

			return hashCode;
		}

		#endregion

		#endregion

		#endregion

		#endregion
	}
}
