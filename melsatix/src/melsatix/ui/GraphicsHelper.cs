using melsatix.ce;
using System.Windows.Forms;

namespace melsatix.ui {
	/// <summary>
	/// Exposes the drawing helpers under melsatix.ui without adding members.
	/// </summary>
	public class GraphicsHelper : melsatix.drawing.GraphicsHelper {
	}
}
