// Stand-in for the NGUI UI library: only the members the project calls. Nothing is drawn.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible, Constrained, ConstrainedOnMobiles
	}

	public Scaling scalingStyle;
	public bool fitWidth;
	public bool fitHeight;
	public int manualWidth;
	public int manualHeight;
}

public class UIPanel : MonoBehaviour
{
	public int depth;
}

public class UICamera : MonoBehaviour
{
	public enum EventType
	{
		World_3D, UI_3D, World_2D, UI_2D
	}

	public EventType eventType;
	public int eventReceiverMask;
	public bool autoHideCursor;
	public bool debug;
}

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight
	}

	public int width = 100;
	public Color color;
	public Pivot pivot;

	/// <summary>
	/// Asks for a redraw, which this stand-in never does.
	/// </summary>
	public void MarkAsChanged()
	{
	}
}

public class UILabel : UIWidget
{
	public string text;
	public Font trueTypeFont;
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIAtlas : MonoBehaviour
{
}

public static class NGUITools
{
	/// <summary>
	/// A copy of the prefab, made a child of parent on parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = prefab.Copy();
		go.transform.parent = parent.transform;
		go.layer = parent.layer;
		return go;
	}
}
