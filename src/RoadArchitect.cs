using UnityEngine;

/// <summary>
/// Declares a parameterless callback delegate and three global mode enums.
/// </summary>
public delegate void OnEndCallback();

#region Enumerations

public enum eEndPointsMode {AUTO, AUTOCLOSED, EXPLICIT}
public enum eOrientationMode {NODE, TANGENT}
public enum eWrapMode {ONCE, LOOP}

#endregion
