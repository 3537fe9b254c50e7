// Stand-in for the Unity engine's RectOffset: left, right, top and bottom edge offsets.
namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal => left + right;
		public int vertical => top + bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

		public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
	}
}
