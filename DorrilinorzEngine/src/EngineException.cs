/*
 * Exception that carries the engine state from the moment it was raised.
 */
using System;

namespace Dorrilin.orzEngine {

	/*Engine系統の関数を使用して発生した例外に使用される例外クラス。*/
	public sealed class EngineException : ApplicationException {
		
		/*この例外が発生した時の<see cref="Engine"/>の内部状態*/
		public readonly EngineState State;

		internal EngineException(string message,EngineState state) : base(message) { State = state; }
		/// <summary>
		/// Reads the current state from the engine's shared instance at construction.
		/// </summary>
		internal EngineException(string message) : this(message,Engine.__instance._state) { }
		internal EngineException(string message,Exception inner,EngineState state) : base(message,inner) { State = state; }

	}
}
