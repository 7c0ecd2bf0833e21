using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds parallel per-tree lists; entry i of each list describes the same tree, so all five lists
/// must be kept the same length.
/// </summary>
public class TreeInstanceComponent : MonoBehaviour
{

    public List<Vector3> position = new List<Vector3>();
    public List<float> widthScale = new List<float>();
    public List<float> heightScale=new List<float>();
    public List<float> rotation = new List<float>();
    public List<GameObject> Prefab = new List<GameObject>();
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
