/*
 * Connects player types to the engine. PlayerInfoAttribute tags a class with its PlayerType and
 * shape file, and PlayerHelper lets one object run hooks over many Player structs. Each Callback
 * copies the passed struct into _player and runs the matching abstract hook, which works through
 * the wrapper properties. For Construct, Destruct and Update it then copies the result back to the
 * caller. The properties reflect whichever player the last callback loaded.
 */
using System;
using Microsoft.DirectX;

namespace Dorrilin.Historica
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class PlayerInfoAttribute : Attribute
    {
        public readonly PlayerType Type;
        public readonly string Name;
        public readonly string ShapeName;

        public PlayerInfoAttribute(PlayerType Type, string ShapeName)
        {
            this.Type = Type;
            this.Name = Type.ToString();
            this.ShapeName = ShapeName;
        }

        /// <summary>
        /// Passing false searches only attributes declared on t itself, not on its base classes;
        /// the method returns null when none is present.
        /// </summary>
        public static PlayerInfoAttribute GetAttribute(Type t)
        {
            object[] atts = t.GetCustomAttributes(
                typeof(PlayerInfoAttribute), false);

            if (atts.Length <= 0)
                return null;
            return atts[0] as PlayerInfoAttribute;
        }
    }

	public abstract class PlayerHelper : HelperBase
	{
        public Player _player;
        
        public abstract void Construct();
        public abstract void Destruct();
        public abstract void Update();
        public abstract void SetCollision();
        public abstract CommitResult Commit();
        public abstract void Draw(ShapeRenderer sr);

        protected override ObjectType ObjectType { get { return ObjectType.Player; } }
        public PlayerType Type { get { return _player.Type; } protected set { _player.Type = value; } }
		public int UniqueID { get { return _player.UniqueID; } protected set { _player.UniqueID = value; } }
		public float X { get { return _player.X; } set { _player.X = value; } }
		public float Y { get { return _player.Y; } set { _player.Y = value; } }
		/// <summary>
		/// Rebuilt from X and Y, which alias Position in the struct, so it returns the same vector
		/// the setter stored.
		/// </summary>
		public Vector2 Position { get { return new Vector2(X, Y); } set { _player.Position = value; } }
		protected int Age { get { return _player.Age; } set { _player.Age = value; } }
		public float Life { get { return _player.Life; } set { _player.Life = value; } }
		public float Damage { get { return _player.Damage; } set { _player.Damage = value; } }
		public int GhostTargetID { get { return _player.GhostTargetID; } }
        public int GhostOffset { get { return _player.GhostOffset; } set { _player.GhostOffset = value; } }
        public bool GhostOffsetAbsolute { get { return _player.GhostOffsetAbsolute; } set { _player.GhostOffsetAbsolute = value; } }
        public bool InReverse { get { return _player.InReverse; } set { _player.InReverse = value; } }
        public float LifeChange { get { return _player.LifeChange; } set { _player.LifeChange = value; } }
        public bool IsGhost { get { return _player.IsGhost; } }
        public int Invincible { get { return _player.Invincible; } set { _player.Invincible = value; } }
        public float ShotDir { get { return _player.ShotDir; } set { _player.ShotDir = value; } }
        public int ShieldMode { get { return _player.ShieldMode; } set { _player.ShieldMode = value; } }
        public float ShieldRotation { get { return _player.ShieldRotation; } set { _player.ShieldRotation = value; } }


        public void CallbackConstruct(ref Player player)
		{
			_player = player;
			Construct();
			player = _player;
		}

		public void CallbackDestruct(ref Player player)
		{
			_player = player;
			Destruct();
            player = _player;
		} 

        public void CallbackUpdate(ref Player player, int index)
		{
			_player = player;
			// Age rises before Update runs, so a player constructed with Age 0 sees Age 1 on its
			// first update.
			Age++;
			Update();
			player = _player;
		}
		
		/// <summary>
		/// Only registers collisions, and nothing is copied back. LoopIndex carries the loop
		/// position during SetCollision and is reset to -1 afterwards. Players with Life 0 or below
		/// add none.
		/// </summary>
		public void CallbackSetCollision(ref Player player, int index)
		{
			_player = player;
			LoopIndex = index;
			if (Life > 0)
				SetCollision();
			LoopIndex = -1;
		}
        
        public void CallbackCommit(ref Player player)
		{
			_player = player;
			// On ContinueExisting the copy goes to GameHelper.Next rather than back into player.
			// On either drop result, Destruct runs on that copy.
			switch (Commit())
			{
				case CommitResult.ContinueExisting:
                    GameHelper.Next(ref _player);
                    break;
				case CommitResult.DropByCrash:
				case CommitResult.DropByEscape:
					Destruct();
					break;
			}
		}

        public void CallbackDraw(ref Player player, Shape shape)
		{
			_player = player;
			Draw(shape.Renderer);
		}

        /// <summary>
        /// Returns false for non-ghosts or when the target lookup fails, leaving state unchanged.
        /// Otherwise it mirrors the target's age, position, life change, invincibility, shot
        /// direction and shield mode, but not its Life or Damage.
        /// </summary>
        protected bool UpdateGhost()
        {
            if (!IsGhost)
                return false;
            Player target;
            if (!GameHelper.QueryGhostTargetInfo(out target, ref _player))
                return false;
            Age = target.Age;
            Position = target.Position;
            LifeChange = target.LifeChange;
            Invincible = target.Invincible;
            ShotDir = target.ShotDir;
            ShieldMode = target.ShieldMode;
            return true;
        }
		protected bool InScreen()
		{
			return InScreen(100.0f);
		}
		/// <summary>
		/// Tests only X. With the default margin of 100 and a screen width of 800, X must lie
		/// between -100 and 900.
		/// </summary>
		protected bool InScreen(float margin)
		{
			float min = -margin, max = GameHelper.ScreenSize.X + margin;
			return Util.IsInRange(min, X, max);
		}

        #region HelperBase member

        protected override int GetUniqueID()
        {
            return UniqueID;
        }

        #endregion
    }
}
