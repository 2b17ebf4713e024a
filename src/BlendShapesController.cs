using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Controller class to apply beat/movement-driven blendshapes (dyn morph)
/// </summary>
[RequireComponent(typeof(SkinnedMeshRenderer))]
public class BlendShapesController : MonoBehaviour
{

    //blendshapescurves
    public List<AnimationCurve> BlendShapesCurves = new List<AnimationCurve>();

    SkinnedMeshRenderer _renderer;

    void Awake()
    {
        _renderer = GetComponent<SkinnedMeshRenderer>();
    }

    void Update()
    {
        if (_renderer == null)
            return;

        //we use the curves per shapekeys to control the facial anim
        for (int i = 0; i < BlendShapesCurves.Count; i++)
        {
            AnimationCurve blendCurve = BlendShapesCurves[i];
            // Curves are evaluated on app time, so they run from startup and not per dance. Curve
            // values of 0–1 become weights of 0–100.
            _renderer.SetBlendShapeWeight(i, blendCurve.Evaluate(Time.time) * 100f);
        }
    }

}
