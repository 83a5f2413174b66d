/*
 * Plain data records for the clipper: Y-keyed linked lists of local minima and scanbeams, output
 * points linked both ways, and pairs of edges or output points with a point.
 */
namespace SVGImporter.ClipperLib
{
	//InternalClipper: Contains classes used internally by the Clipping Library.
	//=====================================================================

	public class IntersectNode
	{
		internal TEdge Edge1;
		internal TEdge Edge2;
		internal IntPoint Pt;
	}

	/// <summary>
	/// Next chains the minima into a list, each carrying its left and right bound edges.
	/// </summary>
	internal class LocalMinima
	{
		internal long Y;
		internal TEdge LeftBound;
		internal TEdge RightBound;
		internal LocalMinima Next;
	}

	internal class Scanbeam
	{
		internal long Y;
		internal Scanbeam Next;
	}


	internal class OutPt
	{
		internal int Idx;
		internal IntPoint Pt;
		internal OutPt Next;
		internal OutPt Prev;
	};



	internal class Join
	{
		internal OutPt OutPt1;
		internal OutPt OutPt2;
		internal IntPoint OffPt;
	};

} //namespace ClipperLib
