/*
 * Draws a stage background of randomly placed circles that move along Y as Progress grows, plus
 * one horizontal band for each stage step and a last band marked FINISH. Construct resets the
 * score counters, rebuilds the ball list from the count in TextParam and loads the ball shape.
 * Update only advances Progress by one, and Commit always keeps the background alive. The balls
 * and the shape are static, so all instances share them and each Construct replaces the previous
 * set.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;
using System.Collections.Generic;
namespace Dorrilin.Historica.BackGrounds
{
	/// <summary>
	/// 球がランダムな速度で縦に移動。
	/// step1ごとにステップを更新し、finish!をいれる
	/// </summary>
	[BackGroundInfo( BackGroundType.Default )]
	public sealed class BackGround1 : BackGroundHelper
	{

		/// <summary>球の座標と半径とスピード</summary>
		private class Ball
		{
			/// <summary>半径</summary>
			public float radius;
			/// <summary>ステージ開始時の位置</summary>
			public Vector2 startPosition;
			/// <summary>スピード</summary>
			public float speed;
			public Ball()
			{
				// Start X is drawn between 0 and 1200 and start Y between -1600 and 1600, so many
				// balls begin off screen and drift in as Progress grows.
				startPosition =
					new Vector2( GameHelper.randVisual.NextFloat( 0, 1200 ), GameHelper.randVisual.NextFloat( -4 * 400, 4 * 400 ) );
				radius = GameHelper.randVisual.NextFloat( 30, 120 );
				speed = GameHelper.randVisual.NextFloat( 1, 8 );
			}

		}
		/// <summary>
		/// Shared by every instance; Construct clears and refills it.
		/// </summary>
		private static List<Ball> balls = new List<Ball>();
		private static Shape ballShape = new Shape();
		#region 関数
		/// <summary>構築時の処理</summary>
		public override void Construct()
		{
			// このBackgroundに関するゲームデータを初期化
			Age = 0;
			Score = 0;
			// These two counters start at -1 rather than 0.
			DamagedEnemy = -1;
			DamagedEnemyShot = -1;

			// 背景を構築
			balls.Clear();
			// The count is read from TextParam on every loop test; a count of zero or less leaves
			// the list empty.
			for ( int i = 0; i < TextParam.Get<int>( "背景.球の数" ); ++i )
			{
				balls.Add( new Ball() );
			}
			// The shape file is read again on each Construct.
			ballShape.Read( "Ball.xml" );
		}
		/// <summary>毎ゲームの更新処理</summary>
		public override void Update()
		{
			Progress += 1;
		}
		/// <summary>生存確認</summary>
		public override CommitResult Commit()
		{
			return CommitResult.ContinueExisting;
		}
		/// <summary>描画</summary>
		public override void Draw( DrawLayer layer )
		{
			DrawHelper drawHelper = DrawHelper.Instance;

			// One vertex is reused for every triangle and line, with its colour switched between
			// fill and line colour inside the loop.
			Vertex dv = new Vertex();
			dv.Color = TextParam.Get<ColorValue>( "背景.線の色" );
			// ステージの表示オフセットを取得
			float offset = GameHelper.GetStage().DisplayOffset;

			#region 球を描画
			for ( int i = 0; i < balls.Count; i++ )
			{
				// Ball Y is start Y + speed × Progress + offset; for example, speed 2.5 after 200
				// updates sits 500 further along Y than its start.
				ballShape.Draw( layer, balls[i].startPosition + new Vector2( 0, balls[i].speed * this.Progress + offset ),
						new Vector2( balls[i].radius, balls[i].radius ), 0f,
						TextParam.Get<ColorValue>( "背景.線の色" ), TextParam.Get<ColorValue>( "背景.塗り色" ) );
			}
			#endregion


			#region 線を描画
			// The first band sits at the player's start Y shifted by the display offset; later
			// bands are placed relative to it.
			float bandY = TextParam.Get<float>( "自機.開始Y位置" ) + offset;
			// Half the band height; each band spans bandY ± halfBandHeight.
			float halfBandHeight = TextParam.Get<float>( "背景.ステップ描画幅" ) / 2;
			// The fill width is the screen width scaled by the stage Phase, e.g. Phase 0.5 on an
			// 800-wide screen fills to 400, while the edge lines always span the full width.
			float right = (float) (GameHelper.ScreenSize.X * GameHelper.GetStage().Phase);
			#region ステージごとにちょっと長さを変えて線をひく
			// The loop runs total + 1 times: indices 0 to total-1 get labels STEP 1 to STEP total,
			// and index total gets FINISH; e.g. total 3 gives STEP 1, 2, 3 and FINISH.
			for ( int i = 0; i < GameHelper.GetStage().Data.Step.total + 1; ++i )
			{
				#region 背景の色のみの四角形を描画
				dv.Color = TextParam.Get<ColorValue>( "背景.塗り色" );

				// Six vertices make two triangles, (0,top)-(right,top)-(right,bottom) and
				// (right,bottom)-(0,bottom)-(0,top), which fill the band from x 0 to right.
				dv.Position = new Vector2( 0, bandY - halfBandHeight );
				layer.Triangles.Add( dv );
				dv.Position = new Vector2( right, bandY - halfBandHeight );
				layer.Triangles.Add( dv );
				dv.Position = new Vector2( right, bandY + halfBandHeight );
				layer.Triangles.Add( dv );
				dv.Position = new Vector2( right, bandY + halfBandHeight );
				layer.Triangles.Add( dv );
				dv.Position = new Vector2( 0, bandY + halfBandHeight );
				layer.Triangles.Add( dv );
				dv.Position = new Vector2( 0, bandY - halfBandHeight );
				layer.Triangles.Add( dv );
				#endregion

				dv.Color = TextParam.Get<ColorValue>( "背景.線の色" );
				#region 線の描画
				if ( i == GameHelper.GetStage().Data.Step.total )
				{
					// 最後の一本線には FINISH っていれなくてはなりません
					// ちなみに これ bboxで文字を描画してるんです
					dv.Color.Red = 0.5f;
					dv.Color.Green = 0.5f;
					// The FINISH text goes in a 200×50 box at x 500, 20 above the band's top edge,
					// sized by its bounding box.
					drawHelper.DrawString( new DrawStringInfo( new System.Drawing.RectangleF( 500, bandY - halfBandHeight - 20, 200, 50 ), "FINISH", dv.Color, DrawStringInfo.SizeType.BoundBox ), layer );
				}
				else
				{
					// 最後じゃない場合
					string lineTxt = String.Format( "STEP {0}", i + 1 );
					drawHelper.DrawString( new DrawStringInfo( new System.Drawing.RectangleF( 0, bandY - halfBandHeight - 20, 20, 20 ), lineTxt, dv.Color ), layer );
				}
				#endregion

				// 横線
				drawHelper.DrawLine( layer, new Vector2( 0, bandY + halfBandHeight ), new Vector2( GameHelper.ScreenSize.X, bandY + halfBandHeight ), dv.Color );
				drawHelper.DrawLine( layer, new Vector2( 0, bandY - halfBandHeight ), new Vector2( GameHelper.ScreenSize.X, bandY - halfBandHeight ), dv.Color );

				// 下にスクロールするために、bandYを減少
				bandY -= TextParam.Get<float>( "自機.周回ごとのY移動距離" );
			}
			#endregion
			#endregion

		}
		/// <summary>消滅時の処理</summary>
		public override void Destruct()
		{
		}
		#endregion
	}
}
