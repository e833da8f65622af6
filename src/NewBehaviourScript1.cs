using UnityEngine;

[ExecuteInEditMode]
public class NewBehaviourScript1 : MonoBehaviour {

    [SerializeField]
    private int a = 0;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // With ExecuteInEditMode this counter also climbs and logs in the editor, not just in play
        // mode.
        ++a;
        Debug.Log(a);
	}
}
