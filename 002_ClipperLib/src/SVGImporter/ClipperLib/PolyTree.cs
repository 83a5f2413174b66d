/*
 * A tree root that also keeps a flat list of all nodes, whose size Total reports. Clear empties
 * both the flat list and the direct children, and the finalizer calls Clear as well.
 */
using System.Collections.Generic;

namespace SVGImporter.ClipperLib
{
	//------------------------------------------------------------------------------
	// PolyTree & PolyNode classes
	//------------------------------------------------------------------------------

	public class PolyTree : PolyNode
	{
		#region Headers
		/// <summary>
		/// Separate from the nested m_Childs, so Total counts every node rather than only the top
		/// level.
		/// </summary>
		internal List <PolyNode> m_AllPolys = new List<PolyNode>();
		#endregion // Headers

		#region Constructors
		public PolyTree() {}

		~PolyTree()
		{
			Clear();
		}
		#endregion //Constructors

		#region Methods
		public void Clear()
		{
			for (int i = 0; i < m_AllPolys.Count; i++)
				m_AllPolys[i] = null;
			m_AllPolys.Clear();
			m_Childs.Clear();
		}

		public PolyNode GetFirst()
		{
			// Returns null for an empty tree.
			if (m_Childs.Count > 0)
				return m_Childs[0];
			else
				return null;
		}
		#endregion //Methods

		#region Properties
		public int Total
		{
			get { return m_AllPolys.Count; }
		}
		#endregion //Properties

	} //end PolyTree
} //namespace ClipperLib
