/*
 * Makes this object's first mesh material pulse by repeatedly fading its alpha to zero over 0.3
 * seconds and back, starting from the color saved in Awake.
 */
using UnityEngine;
using BeauRoutine;
using System.Collections;

namespace Lorbetor {
  public class PulsingSeethru : MonoBehaviour {
    private Material _material;
    private Routine _fadeAnim;
    private Color _startColor;

    void Awake() {
      // Reading materials gives this renderer its own material instances, so the fade affects only
      // this object.
      _material = GetComponent<MeshRenderer>().materials[0];
      _startColor = _material.color;
    }

    void Start() {
      _material.color = _startColor;
      _fadeAnim.Replace(this, StartPulsing());
    }

    IEnumerator StartPulsing() {
      yield return _material.FadeTo(0, 0.3f).YoyoLoop(false);
    }

  }

}
