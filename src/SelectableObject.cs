using UnityEngine;

///////////////////////////////////////////////////////////////////////////////////
// Object which has this script handle its highlight effect
// Add this script only to the object that want its color interpolate
///////////////////////////////////////////////////////////////////////////////////

[System.Serializable]
public class SelectableObject : MonoBehaviour
{
  //---------------------------------------------------------
  // Data Variables

  Renderer _renderTarget; // object which its color should be interpolated
  float _timer;

	//---------------------------------------------------------  
	// Unity Override Function

	public void Start ()
  {
    // Uses this object's own renderer when none was set. If there is neither, the component
    // destroys itself.
    if (_renderTarget == null && this.gameObject.renderer)
      _renderTarget = this.gameObject.renderer;
    else if (_renderTarget == null)
      Destroy(this);
  }

  //---------------------------------------------------------
  // Interface Function

  public void SetRenderTarget(Renderer renderer)
  {
    _renderTarget = renderer;
  }

  public void SetEnable(bool isEnable)
  {
    this.enabled = isEnable;
  }

  /// <summary>
  /// Restores the same mid grey that the highlight starts from, so disabling leaves no highlight
  /// behind.
  /// </summary>
  public void OnDisable()
  {
    if (_renderTarget != null)
      _renderTarget.material.color = new Color(0.5f, 0.5f, 0.5f);
  }

  public void Update()
  {
    // update color interpolation variables
    float offset = _timer * 0.8f * 0.25f;
    // Brightness ramps from 0.5 toward 0.7 and then snaps back. _timer rises by 0.75 per second,
    // about 1.33 s per cycle, and is scaled by 0.2.
    float c = 0.5f + offset;
    // .material gives this renderer its own material instance, so only this object's colour
    // changes.
    _renderTarget.material.color = new Color(c,c,c);
    _timer += Time.deltaTime * 0.75f;
    if(_timer > 1)
      _timer = 0;
  }

}
