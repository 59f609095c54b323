/*
 * Holds a fixed table of four simple hatching styles, looked up by exact name or by index. An
 * unknown name gives null, and an index outside 0 to NumHatchingStyle() - 1 throws.
 */
namespace PreCad.Shape.Style {
	public static class HatchingStyleManager {
		private static readonly HatchingStyle[] _hatchings = new HatchingStyle[] {
			new SimpleHatchingStyle("single", 1, false),
			new SimpleHatchingStyle("double", 2, false),
			new SimpleHatchingStyle("tripple", 3, false),
			new SimpleHatchingStyle("cross", 1, true),
		};

		public static HatchingStyle? GetHatchingStyle(string name) {
			return _hatchings.FirstOrDefault(x => x.Name == name);
		}

		public static int NumHatchingStyle() {
			return _hatchings.Length;
		}

		public static HatchingStyle GetHatchingStyle(int i) {
			return _hatchings[i];
		}
	}
}
