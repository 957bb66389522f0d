/*
 * Holds a scan position as two doubles, written by XmlSerializer as the short attributes a and b,
 * which ToString also uses.
 */
using System.Xml.Serialization;

namespace dorlaNia.Configuration.Model
{
	public struct ScanPosition
	{
		[XmlAttribute(AttributeName = "a")]
		public double Angle { get; set; }
		[XmlAttribute(AttributeName = "b")]
		public double Swing { get; set; }
		public ScanPosition( double angle, double swing )
		{
			Angle = angle;
			Swing = swing;
		}

		public override string ToString()
		{
			return "a:" + Angle.ToString() + "; b:" + Swing.ToString();
		}
	}
}
