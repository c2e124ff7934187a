/*
 * Shared hit-area registration for enemies and shots. The AddCollision overloads build a dot, a
 * centred rectangle or a circle CollisionInfo. The private overload stamps it with GetUniqueID and
 * LoopIndex and hands it to GameHelper under the subclass's ObjectType. LoopIndex stays -1 except
 * while a CallbackSetCollision runs, so a call from anywhere else throws.
 */
using System;
using Dorrilin.orzEngine;

namespace Dorrilin.Historica
{
	public abstract class HelperBase
	{
		//頻繁に参照するためプロパティだと重いかも。とりあえず Stage をひきずってくるフィールドを作りました。
		public Stage _stage;
		protected abstract ObjectType ObjectType { get; }
		protected abstract int GetUniqueID();

		#region 当り判定の制御

		protected void AddCollision(Microsoft.DirectX.Vector2 point)
		{
			CollisionInfo info = default(CollisionInfo);
			info.Type = CollisionShapeType.Dot;
			info.Dot.Center = point;
			AddCollision(ref info);
		}

		protected void AddCollision(Microsoft.DirectX.Vector2 center, float width, float height)
		{
			AddCollision(center, width, height, 0f);
		}

		protected void AddCollision(Microsoft.DirectX.Vector2 center, float width, float height, float rotation)
		{
			CollisionInfo info = default(CollisionInfo);
			info.Type = CollisionShapeType.Rect;
			// The centre is converted to a top-left corner: centre (100, 50) with size 120 by 120
			// gives a rectangle starting at (40, -10).
			info.Rect.Rectangle = new Dorrilin.orzEngine.Rectangle(
				center.X - width * 0.5f,
				center.Y - height * 0.5f,
				width, height);
			info.Rect.Rotation = rotation;
			AddCollision(ref info);
		}

		protected void AddCollision(Microsoft.DirectX.Vector2 center, float radius)
		{
			CollisionInfo info = default(CollisionInfo);
			info.Type = CollisionShapeType.Circle;
			info.Circle.Center = center;
			info.Circle.Radius = radius;
			AddCollision(ref info);
		}

		private void AddCollision(ref CollisionInfo info)
		{
			if (LoopIndex == -1)
				throw new Exception("SetCollision メソッド内で呼び出してください");
			info.CharacterID = this.GetUniqueID();
			info.ObjectIndex = LoopIndex;
			info.UpdateBoundingBox();
			GameHelper.AddCollisionInfo(ObjectType, ref info);
		}

		#endregion
		protected int LoopIndex = -1;
	}
}
