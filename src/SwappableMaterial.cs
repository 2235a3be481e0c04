/*
 * A component holding material indices, a renderer and alternate normal, invincible and police
 * models for one object.
 */
using UnityEngine;

public class SwappableMaterial : MonoBehaviour {
	public int[] MaterialIndecis = new int[1];

	public GameObject NormalModel;
	public GameObject InvincModel;
	public GameObject PoliceProp;
    public MeshRenderer Renderer;
}
