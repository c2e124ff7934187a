/*
 * Declares the game-wide enums for object kinds, outcomes, collision shapes, effects, shot and
 * enemy kinds, input actions and game-over reasons.
 */
using System;
using System.Windows.Forms;
using Dorrilin.orzEngine;
using Dorrilin.Historica;
using Microsoft.DirectX;

namespace Dorrilin.Historica
{
	#region EnumType

	/// <summary>
	/// Destruct overrides switch on this value; the shown base shot handler adds a 200-point score
	/// effect only for DropByCrash.
	/// </summary>
	public enum CommitResult
	{
		ContinueExisting, DropByCrash, DropByEscape
	}

	public enum ObjectType
	{
		Player, PlayerShot, Enemy, EnemyShot, BackGround, Effect
	}

	public enum BackGroundType
	{
		Default
	}

	public enum ClearState
	{
		NotPlayed, Failed, Cleared, NoMissCleared
	}

	public enum CollisionShapeType
	{
		Disabled, Dot, Rect, Circle
	}

	public enum EffectType
	{
		Particle, Debris, Impact, AddScore
	}

	public enum EnemyShotType
	{
		Shot1, Shot2, Shot3, Shot4, Shot5, Shot6, Shot7, Shot8
	}

	public enum EnemyType
	{
		/// <summary>
		/// Numbering starts at 1, so Zako07 is 7 and Zako12 is 12, while Boss01 is fixed at 101.
		/// </summary>
		Zako01 = 1, Zako02, Zako03, Zako04, Zako05, Zako06, Zako07, Zako08, Zako09, Zako10, Zako11, Zako12,
		Boss01 = 101
	}

	public enum GameActions
	{
		Up, Right, Down, Left, Shot, Barrier, Next, Escape
	}

	public enum GameOverReason
	{
		Clear, Failed, MemoryLimit, Escape, OutOfMemoryException
	}

	public enum PlayerShotType
	{
		NormalShot, Barrier, BarrierL
	}

	public enum PlayerType
	{
		Normal
	}

	#endregion EnumType

}
