using PreCad.Document.Serialize.ParSerialize;

namespace PreCad.Shape.Style {
	/// <summary>
	/// The centre is a fraction of the fill extent, with the default 0.5 centring the circle in it.
	/// This part reads the centre in its "x"/"y" form; the rest of the class is in RadialGradient.cs.
	/// </summary>
	public partial class RadialGradient {
		/// <summary>
		/// Files may store the centre as separate "x" and "y" tags instead of "p0" (with a radius
		/// "r", which this brush does not use and which is skipped).
		/// </summary>
		private bool ReadCenterTag(ParSerializeReader r, string tag) {
			switch(tag) {
				case "x":
					X = r.ReadFloat();
					return true;

				case "y":
					Y = r.ReadFloat();
					return true;

				default:
					return false;
			}
		}
	}
}
