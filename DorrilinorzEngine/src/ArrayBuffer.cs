/*
 * Keeps items in an array that is usually larger than the used count, doubling the array whenever
 * an add would not fit. Every add path calls SecureExtendLength before it writes at _length and
 * then advances _length. Sorting, searching, ForEach and enumeration cover only the first _length
 * slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dorrilin.orzEngine {

	public sealed class ArrayBuffer<T> : IEnumerable<T>{

		/// <summary>
		/// Slots from _length to the end of the array hold leftover or default values.
		/// </summary>
		public T[] _buffer;
		private int _length;

		public int Length {
			get { return _length; }
		}

		public int Count{
			get { return _length; }
		}

		public ArrayBuffer(int capacity){
			_buffer = new T[capacity];
		}

		private void SecureExtendLength(int addLength){
			// Example: with capacity 0, adding 3 gives size 1, then 2, then 4, so Resize(4) runs;
			// with capacity 4 and 3 items, adding 1 needs no resize.
			if(_buffer.Length < _length + addLength){
				int size = Math.Max(_buffer.Length * 2, 1);
				while(size < _length + addLength){ size = size * 2; }
				Resize(size);
			}
		}

		public void Add(T item){

			SecureExtendLength(1);
			_buffer[_length] = item;
			_length++;

		}

		public void AddRange(T[] source, int sourceIndex, int length){

			SecureExtendLength(length);
			Array.Copy(source, sourceIndex, _buffer, _length, length);
			_length += length;

		}

		public void AddRange(T[] source){

			SecureExtendLength(source.Length);
			Array.Copy(source, 0, _buffer, _length, source.Length);
			_length += source.Length;

		}

		public void AddRange(IEnumerable<T> source){

			// Arrays take the single bulk copy, while other sequences are added item by item and
			// may grow the array several times.
			if(source is T[]){
				this.AddRange(source as T[]);
				return;
			}

			foreach(T o in source){
				this.Add(o);
			}
		}

		public void Clear(){
			// Only the count is reset; the array keeps its capacity and its old contents.
			_length = 0;
		}

		public void Resize(int size){

			System.Diagnostics.Trace.WriteLine(string.Format("{0}::Resize {1} -> {2}",GetType(),_buffer.Length,size));

			Array.Resize(ref _buffer,size);
			// Shrinking below the count cuts _length to the new size, which drops the items past
			// it.
			_length = Math.Min(_buffer.Length,_length);
		}

		public T this[int index]{
			// Reads the array directly, so an index past the count but inside the capacity returns
			// a leftover value instead of throwing.
			get{ return _buffer[index]; }
			set{

				if(index < _length){
					_buffer[index] = value;
					return;
				}
				if(index == _length){
					Add(value);
					return;
				}

				throw new IndexOutOfRangeException();
			}
		}

		public void ForEach(Action<T> action){
			for(int i=0;i<_length;i++){
				action(_buffer[i]);
			}
		}

		public void ForEach(Proc<T> proc){
			for(int i=0;i<_length;i++){
				// Passes each slot by reference with its index, so the callback can replace
				// elements in place.
				proc(ref _buffer[i],i);
			}
		}

		public void Sort(){
			Sort(0,_length);
		}

		public void Sort(IComparer<T> comp){
			Sort(0,_length,comp);
		}

		public void Sort(int startIndex,int length){
			if(startIndex + length > _length){ throw new IndexOutOfRangeException(); }
			Array.Sort(_buffer,startIndex,length);		
		}

		public void Sort(int startIndex,int length,IComparer<T> comp){
			if(startIndex + length > _length){ throw new IndexOutOfRangeException(); }
			Array.Sort(_buffer,startIndex,length,comp);
		}

		public int BinarySearch(T value){
			return BinarySearch(0,_length,value);
		}

		public int BinarySearch(int startIndex,int length,T value){
			if(startIndex + length > _length){ throw new IndexOutOfRangeException(); }
			return Array.BinarySearch(_buffer,startIndex,length,value);
		}

		public int BinarySearch(T value,IComparer<T> comp){
			return Array.BinarySearch(_buffer,0,_length,value,comp);
		}

		public int BinarySearch(int startIndex,int length,T value,IComparer<T> comp){
			if(startIndex + length > _length){ throw new IndexOutOfRangeException(); }
			return Array.BinarySearch(_buffer,startIndex,length,value,comp);
		}


		public IEnumerator<T> GetEnumerator(){

			for(int i=0;i<_length;i++){
				yield return _buffer[i];
			}

		}

		IEnumerator IEnumerable.GetEnumerator(){
			return GetEnumerator();
		}

	}
}
