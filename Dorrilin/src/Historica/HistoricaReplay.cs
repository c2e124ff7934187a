/*
 * Records per-frame snapshots of blittable structs for replay: Add or AddRange append records
 * during a frame, EndFrame closes it, and closed frames are read back by frame number, or by frame
 * and unique ID. Index[f] holds the History count at the end of frame f, so frame f spans
 * [Index[f-1], Index[f]), and frame 0 starts at 0. IDs grows in step with History and is sorted by
 * UniqueID within each frame, which lets TryGetObject binary-search it. Save and Load handle the
 * counters, the records as ints, the whole Index array and the ID pairs in that order.
 */
using System;
using System.Collections.Generic;
using Dorrilin.orzEngine;

namespace Dorrilin.Historica {
	/// <summary>
	/// Pairs a record's UniqueID with its position in History; the comparer orders by UniqueID
	/// alone.
	/// </summary>
	struct IdToIndex {
		public int UniqueID;
		public int Index;

		public IdToIndex(int id, int index) {
			UniqueID = id; Index = index;
		}

		public static Comparer DefaultComparer = new Comparer();

		public sealed class Comparer : IComparer<IdToIndex> {
			public int Compare(IdToIndex x, IdToIndex y) {
				if (x.UniqueID < y.UniqueID) return -1;
				if (x.UniqueID > y.UniqueID) return +1;
				return 0;
			}
		}
	}


	public sealed class HistoryStore<T> : IHistoricaReplay where T : struct, IBlittable {
		#region フィールド
		readonly private List<T> History = new List<T>();
		readonly private int[] Index = new int[72000];
		readonly private List<IdToIndex> IDs = new List<IdToIndex>();

		public int CurrentTrueFrame = 0;
		public int LastIndexedFrame = -1;
		#endregion

		#region シリアライズ用関数
		/// <summary>
		/// The write order must match Load exactly; every one of the 72000 Index entries is written
		/// however many frames are used.
		/// </summary>
		public void Save(System.IO.Stream stream) {
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(stream);
			bw.Write(CurrentTrueFrame);
			bw.Write(LastIndexedFrame);

			History.TrimExcess(); IDs.TrimExcess();
			bw.Write(History.Count); bw.Write(IDs.Count);

			foreach (var e in History) {
				for(int i = 0;i < e.NumDWORD;i++){
					bw.Write(e.GetInt(i));
				}
			}
			for (int i = 0; i < Index.Length; i++) {
				bw.Write(Index[i]);
			}
			foreach (var e in IDs) {
				bw.Write(e.UniqueID); bw.Write(e.Index);
			}
		}

		public void Load(System.IO.Stream stream) {
			System.IO.BinaryReader br = new System.IO.BinaryReader(stream);
			CurrentTrueFrame = br.ReadInt32();
			LastIndexedFrame = br.ReadInt32();
			int historyCount = br.ReadInt32();
			int numIDs = br.ReadInt32();

			History.Clear(); IDs.Clear();

			for (int i = 0; i < historyCount; i++) {
				T element = new T();
				for (int j = 0; j < element.NumDWORD; j++) {
					element.Set(j, br.ReadInt32());
				}
				History.Add(element);
			}
			for (int i = 0; i < Index.Length; i++) {
				Index[i] = br.ReadInt32();
			}
			for (int i = 0; i < numIDs; i++) {
				int id = br.ReadInt32(), index = br.ReadInt32();
				IDs.Add(new IdToIndex(id, index));
			}
		}
		#endregion

		/// <summary>
		/// Call once after each frame's adds. The sort starts at the previous frame's end, so only
		/// this frame's ID entries are reordered, while History keeps insertion order and each
		/// entry still points at its record.
		/// </summary>
		public void EndFrame() {
			LastIndexedFrame = CurrentTrueFrame;
			Index[LastIndexedFrame] = History.Count;
			
			{
				int startIndex = LastIndexedFrame == 0 ? 0 : Index[LastIndexedFrame - 1];
				IDs.Sort(startIndex, IDs.Count - startIndex, IdToIndex.DefaultComparer);
			}
			CurrentTrueFrame++;
		}

		public bool TryGetObject(out T dest, int trueFrame, int uniqueID) {
			if (trueFrame < 0) {
				dest = default(T);
				return false;
			}
			if (trueFrame > LastIndexedFrame) {
				dest = default(T);
				return false;
			}
			// Example: Index[4]=10 and Index[5]=13 make frame 5 the entries 10 to 12, and only
			// those three are searched.
			int startIndex = trueFrame == 0 ? 0 : Index[trueFrame - 1];
			int nextStartIndex = Index[trueFrame];
			int index = IDs.BinarySearch(startIndex, nextStartIndex - startIndex, new IdToIndex(uniqueID, 0), IdToIndex.DefaultComparer);
			if (index < 0) {
				dest = default(T);
				return false;
			}
			int indexInHistory = IDs[index].Index;
			dest = History[indexInHistory];
			return true;
		}

		/// <summary>
		/// As an iterator, this checks its range only when enumeration starts; GetObjectsArray
		/// instead returns an empty list for such frames.
		/// </summary>
		public IEnumerable<T> GetObjects(int trueFrame) {
			if (trueFrame < 0) throw new IndexOutOfRangeException();
			if (trueFrame > LastIndexedFrame) throw new IndexOutOfRangeException();
			int startIndex = trueFrame == 0 ? 0 : Index[trueFrame - 1];
			int nextStartIndex = Index[trueFrame];
			for (int i = startIndex; i < nextStartIndex; i++) {
				yield return History[i];
			}
		}
		public List<T> GetObjectsArray(int trueFrame) {
			if (trueFrame < 0) return History.GetRange(0, 0);
			if (trueFrame > LastIndexedFrame) return History.GetRange(0, 0);
			int startIndex = trueFrame == 0 ? 0 : Index[trueFrame - 1];
			int nextStartIndex = Index[trueFrame];
			return History.GetRange(startIndex, nextStartIndex - startIndex);
		}
		public void ForEach(int frame, Action<T> action) {
			if (frame < 0) throw new IndexOutOfRangeException();
			if (frame > LastIndexedFrame) throw new IndexOutOfRangeException();
			int startIndex = frame == 0 ? 0 : Index[frame - 1];
			int nextStartIndex = Index[frame];
			for (int i = startIndex; i < nextStartIndex; i++) {
				action(History[i]);
			}
		}


		#region ヒストリサイズ取得
		public int Size {
			get {
				return History.Count * SizeT + IDs.Count * SizeIdToIndex + IDs.Count * 4;
			}
		}
		#endregion

		#region static変数
		static readonly int SizeT = orzUtil.SizeOf<T>();
		static readonly int SizeIdToIndex = orzUtil.SizeOf<IdToIndex>();
		static readonly Converter<T, int> ExtractID;
		#endregion
		/// <summary>
		/// Runs once per T: throws unless T's size is exactly NumDWORD four-byte ints, then builds
		/// ExtractID, which reads T's public UniqueID field directly.
		/// </summary>
		static HistoryStore() {
			{
				if (SizeT / 4 != new T().NumDWORD) throw new Exception();
			}

			{
				System.Reflection.Emit.DynamicMethod DMGetUniqueID = new System.Reflection.Emit.DynamicMethod(
					"ExtractIDImpl",
					typeof(int),
					new Type[] { typeof(T) },
					typeof(HistoryStore<T>),
					true);
				System.Reflection.Emit.ILGenerator ilg = DMGetUniqueID.GetILGenerator();
				ilg.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
				ilg.Emit(System.Reflection.Emit.OpCodes.Ldfld, typeof(T).GetField("UniqueID"));
				ilg.Emit(System.Reflection.Emit.OpCodes.Ret);
				ExtractID = (Converter<T, int>)DMGetUniqueID.CreateDelegate(typeof(Converter<T, int>));
			}

		}
		public void Add(T source) {
			int index = History.Count;
			// The new ID entry stays unsorted until EndFrame.
			History.Add(source); IDs.Add(new IdToIndex(ExtractID(source), index));
		}

		public void AddRange(IEnumerable<T> source) {
			int startIndex = History.Count;
			History.AddRange(source);
			int currentIndex = History.Count;
			for(int i = startIndex;i < currentIndex;i++){
				IDs.Add(new IdToIndex(ExtractID(History[i]), i));
			}
		}


		/// <summary>
		/// Removes frames startTrueFrame to endTrueFrame inclusive; IDs and History grow in step,
		/// so the same positions go from both. Example: Index[2]=5 and Index[4]=12 with frames 3 to
		/// 4 give startIndex 5 and deleteCount 7.
		/// </summary>
		public void DeleteFrameRange(int startTrueFrame, int endTrueFrame) {
			int startIndex = startTrueFrame == 0 ? 0 : Index[startTrueFrame - 1];
			int endIndex = Index[endTrueFrame] - 1;
			int deleteCount = endIndex - startIndex + 1;
			//IDsは全体から※削除する
			IDs.RemoveRange(startIndex, deleteCount);
			History.RemoveRange(startIndex, deleteCount);
			// The IDs left after the range point into History, which moved down by deleteCount.
			for (int i = startIndex; i < IDs.Count; i++) {
				IDs[i] = new IdToIndex(IDs[i].UniqueID, IDs[i].Index - deleteCount);
			}
			//Historyは後ろを詰める
			int t = 0;
			for (t = startTrueFrame; t <= endTrueFrame; t++) {
				Index[t] = startIndex; // The deleted frames are left empty at the place they held.
			}
			for (; t < Index.Length; t++) {
				// Entries still 0 belong to frames never closed, or to frames that held nothing
				// from the start, and stay 0.
				if (Index[t] > 0) {
					Index[t] -= deleteCount;
				}
			}
		}
	}
}
