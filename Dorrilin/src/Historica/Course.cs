/*
 * Loads a looping path from an XML file, fits a spline through its edge points, and samples one
 * position and heading per frame. ReadCourse deserializes the file and then calls Create.
 * GetPosition and GetDirection read those samples and wrap the frame number by the loop length.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.DirectX;
using System.IO;
using Dorrilin.Util;

namespace Dorrilin.Historica {
	[XmlRoot("Course")]
	public class Course {
		[XmlElement]
		public float TimeSpan;

		[XmlElement]
		public float Scale;

		[XmlElement("Edge")]
		public List<EdgeElement> _edges = new List<EdgeElement>();

		[XmlIgnore]
		int _loopFrame;
		[XmlIgnore]
		List<Vector2> course = new List<Vector2>();
		[XmlIgnore]
		List<float> courseDir = new List<float>();

		/// <summary>
		/// Returns null only when the file cannot be opened; an error from Deserialize is not
		/// caught.
		/// </summary>
		public static Course ReadCourse(string filename, int loopFrame) {
			XmlSerializer xs = new XmlSerializer(typeof(Course));
			FileStream fs = null;
			try {
				fs = new FileStream(filename, FileMode.Open);
			} catch (Exception) {
				return null;
			}
			Course c;
			using (fs)
				c = (Course)xs.Deserialize(fs);
			c.Create(loopFrame);
			return c;
		}


		public void Create(int loopFrame) {
			Dictionary<float, EdgeInfo<Vector2>> edgeMap = new Dictionary<float, EdgeInfo<Vector2>>();
			// Each edge is keyed twice, at its own time and one TimeSpan earlier, so the spline
			// has points on both sides of zero; an edge whose time matches another key replaces
			// it.
			for (int i = -1; i < 1; i++) {
				foreach (EdgeElement edge in _edges) {
					edgeMap[edge.time + i * TimeSpan] = new EdgeInfo<Vector2>(new Vector2(edge.x, edge.y) * Scale, 
						Util.RectVector(edge.direction, edge.speed) * Scale);
				}
			}
			Spline<Vector2, Vector2Calculator> cs = new Spline<Vector2, Vector2Calculator>(edgeMap);
			for (int i = 0; i < loopFrame; i++) {
				float t = TimeSpan / loopFrame * i;
				// Samples fall in (-TimeSpan/2, TimeSpan/2]: with TimeSpan 10 and loopFrame 4, t
				// runs 0, 2.5, 5, then 7.5 becomes -2.5.
				if (t > TimeSpan / 2) t -= TimeSpan;
				course.Add(cs[t]);
				courseDir.Add(Util.GetDirection(cs.Derivative(t)));
			}
			_loopFrame = loopFrame;
		}

		public Vector2 GetPosition(int frame) {
			// Adding _loopFrame first makes frame -1 read the last sample.
			return course[(frame + _loopFrame) % _loopFrame];
		}
		public float GetDirection(int frame) {
			return courseDir[(frame + _loopFrame) % _loopFrame];
		}

		public class EdgeElement {
			[XmlAttribute]
			public float time;
			[XmlAttribute]
			public float x;
			[XmlAttribute]
			public float y;
			[XmlAttribute]
			public float direction;
			[XmlAttribute]
			public float speed;
		}

		public void DumpAllCourse() {
			
		}
	}
}
