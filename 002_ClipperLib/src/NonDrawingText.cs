/*
 * A Text that never rebuilds its material or vertices and outputs an empty mesh.
 */
using UnityEngine.UI;

public class NonDrawingText : Text
{
	public override void SetMaterialDirty() { }
	public override void SetVerticesDirty() { }

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
}
