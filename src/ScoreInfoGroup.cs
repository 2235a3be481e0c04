using UnityEngine;

/// <summary>
/// One score line of the continue screen: the score, its label and the graphic that marks the best
/// record.
/// </summary>
public class ScoreInfoGroup : MonoBehaviour
{
    public GameObject SpecialGraphic;
    public tk2dTextMesh ScoreText;
    public tk2dTextMesh LabelText;
}
