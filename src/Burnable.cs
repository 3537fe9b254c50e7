/*
 * Each time it is enabled in the editor, captures this object's shared mesh and the shader name of
 * each renderer material.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Burnable : MonoBehaviour
{
  public Mesh meshToBurn = null;
  public List<string> shaders = new List<string>();
  
  void OnEnable() {    
    if(Application.isEditor) {
      PopulateDetails();
    }
  }
  
  /* Populate the mesh and shaders to interact with when burning */
  void PopulateDetails() {
    shaders.Clear();
    meshToBurn = GetComponent<MeshFilter>().sharedMesh;
    
    foreach (Material material in GetComponent<MeshRenderer>().sharedMaterials) {
      // Null material slots add an empty entry, keeping list positions matched to the material
      // slots.
      shaders.Add(material ? material.shader.name : string.Empty);
    }
  }
}
