using UnityEngine;

/// <summary>
/// A widget read from a layout data file; position and size are in screen pixels once LoadDataFile
/// has multiplied them by the grid size.
/// </summary>
public class GUIObject
{
	public int texture;				// texture-identifier of the data-format
	public string filename;			// texture-filename
	public int x;					// for designer
	public int y;					// for designer
	public int width;				// for designer
	public int height;				// for designer
	public int index;				// for designer
	public bool isTiled;			// for designer
	public Color color;				// gui-color
	public string name;				// widget-name
	public Texture2D drawTexture;	// drawing texture 

	public GUIObject()
	{
		color = Color.white;
	}
	
	public virtual Rect GetRect()
	{
		return GetRect( 0, 0, 0, 0 );
	}

	/// <summary>
	/// Offsets are added, not multiplied: for example x=10 with offset_x=100 gives a rect starting
	/// at 110.
	/// </summary>
	public virtual Rect GetRect( int offset_x, int offset_y, int offset_w, int offset_h )
	{
		return new Rect( x + offset_x, y + offset_y, width + offset_w, height + offset_h ); 
	}
	
	public virtual void SetRect( Rect rect )
	{
		// Fractions are truncated toward zero, so 12.9 becomes 12.
		x = (int)rect.x;
		y = (int)rect.y;
		width = (int)rect.width;
		height = (int)rect.height;
	}

	public virtual void SetTexture( string filename )
	{
		AppManager.instance.GUIManager().SetGUITexture( this, filename );
	}
}
