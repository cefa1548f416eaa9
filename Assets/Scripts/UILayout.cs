/// <summary>
/// Plain data: an array of Layer entries, each gfx with w, h, x, y.
/// </summary>
public class UILayout {
	public Layer[] Layout;
	
	public class Layer {
		public string gfx;
		public int w;
		public int h;
		public int x;
		public int y;
	}
}
