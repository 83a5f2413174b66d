using System.Collections.Generic;

namespace SVGImporter.ClipperLib
{
	//------------------------------------------------------------------------------
	// The library's basic types, as far as PolyTree and the internal classes use them
	//------------------------------------------------------------------------------

	public struct IntPoint
	{
	}

	/// <summary>
	/// An edge of the clipped polygons; the internal classes refer to it only.
	/// </summary>
	internal class TEdge
	{
	}

	public class PolyNode
	{
		/// <summary>
		/// The nodes directly below this one; PolyTree keeps its top-level outlines here.
		/// </summary>
		internal List<PolyNode> m_Childs = new List<PolyNode>();
	}
} //namespace ClipperLib
