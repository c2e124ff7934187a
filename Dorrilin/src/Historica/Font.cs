/*
 * Caches one glyph set per font name and measures strings by laying those glyphs out left to right
 * and line by line. A character whose shape file fails to load is simply absent, so measuring
 * skips it and GetShape returns null for it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Dorrilin.orzEngine;
using Microsoft.DirectX;


namespace Dorrilin.Historica {
	public class Font {
		private static Dictionary<string, Font> _fontLibrary;
		public static Font GetFont(string fontName) {
			if (_fontLibrary == null) {
				_fontLibrary = new Dictionary<string,Font>();
			}
			try {
				return _fontLibrary[fontName];
			} catch (KeyNotFoundException) {
				_fontLibrary[fontName] = new Font(fontName);
				return _fontLibrary[fontName];
			}
		}

		private Dictionary<char, Shape> fontShape = new Dictionary<char, Shape>();

		private Font(string fontName) {
			// Covers codes 0x20 to 0x7E; the file name uses two uppercase hex digits, so 'A'
			// (0x41) reads font\<name>\41.xml, and any exception from Read drops just that glyph.
			for(int i = 0x20;i < 0x7F;i++){
				Shape s = new Shape();
				try {
					s.Read(string.Format("font\\{0}\\{1:X2}.xml", fontName, i));
					fontShape[(char) i] = s;
				}catch(Exception){
				}
			}
		}

		public RectangleF GetBoundBox(string drawString) {
			// If the string holds no known character, these starting values are returned
			// unchanged.
			float left = float.MaxValue, right = float.MinValue, top = float.MaxValue, bottom = float.MinValue;
			Vector2 currentPos = new Vector2(0f, 0f);
			Shape ch;
			float currentDY = 0;
			for (int i = 0; i < drawString.Length; i++) {
				if (drawString[i] == '\n') {
					currentPos.X = 0;
					// A newline moves down by the height of the last glyph on the line, not the
					// tallest; an empty line adds nothing.
					currentPos.Y += currentDY;
					currentDY = 0;
				} else {
					try {
						ch = fontShape[drawString[i]];
					} catch (KeyNotFoundException) {
						// An unknown character does not advance the pen.
						continue;
					}
					Vector2 topLeft = ch.topLeft;
					Vector2 bottomRight = ch.bottomRight;
					float t = topLeft.X + currentPos.X;
					if (left > t) left = t;
					t = bottomRight.X + currentPos.X;
					if (right < t) right = t;
					t = topLeft.Y + currentPos.Y;
					if (top > t) top = t;
					t = bottomRight.Y + currentPos.Y;
					if (bottom < t) bottom = t;
					currentPos.X += ch.Size.Width;
					currentDY = ch.Size.Height;
				}
			}
			return new RectangleF(left, top, right - left, bottom - top);
		}

		public Shape GetShape(Char character) {
			try {
				return fontShape[character];
			} catch (KeyNotFoundException) {
				return null;
			}
		}


	}




}
