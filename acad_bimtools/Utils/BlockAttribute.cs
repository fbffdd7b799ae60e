/*
 * Carries the settings for one block attribute: prompt, tag, default text, field, two visibility
 * flags, and text height and width factor.
 */
using NordaRia.DatabaseServices;
using NordaRia.Geometry;

namespace acad_bimtools.Utils
{
	public class BlockAttribute
	{
		public string Prompt { get; set; }
		
		public string Tag { get; set; }

		public string Text { get; set; }

		public Field Field { get; set; }

		public bool IsHidden { get; set; }

		public bool AbsolutelyHidden { get; set; }

		public double TextHeight { get; set; }

		public double WidthFactor { get; set; }
	}
}
