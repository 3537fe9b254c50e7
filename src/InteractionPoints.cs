/*
 * Builds four named approach points around an object at startup and picks the one nearest a given
 * transform. Awake creates an InteractionPoints child holding FrontPoint, BackPoint, LeftPoint and
 * RightPoint, each offset from the object's origin along its forward or right axis.
 * GetClosestPoint finds them again by name, so it needs Awake to have run and the names to stay as
 * they are.
 */
using System.Collections.Generic;
using UnityEngine;

public class InteractionPoints : MonoBehaviour {

    void Awake() {
        GameObject AllPoints = new GameObject();
        GameObject FrontPoint = new GameObject();
        GameObject BackPoint = new GameObject();
        GameObject LeftPoint = new GameObject();
        GameObject RightPoint = new GameObject();

        AllPoints.name = "InteractionPoints";
        FrontPoint.name = "FrontPoint";
        BackPoint.name = "BackPoint";
        LeftPoint.name = "LeftPoint";
        RightPoint.name = "RightPoint";

        // Each new object starts at the scene root, so it is parented and zeroed before being
        // offset.
        AllPoints.transform.SetParent(transform);
        AllPoints.transform.localPosition = Vector3.zero;
        FrontPoint.transform.SetParent(AllPoints.transform);
        FrontPoint.transform.localPosition = Vector3.zero;
        // transform.forward and transform.right are unit vectors in world space, so each offset is
        // one world unit whatever the object's scale.
        FrontPoint.transform.position += transform.forward;
        BackPoint.transform.SetParent(AllPoints.transform);
        BackPoint.transform.localPosition = Vector3.zero;
        BackPoint.transform.position -= transform.forward;
        LeftPoint.transform.SetParent(AllPoints.transform);
        LeftPoint.transform.localPosition = Vector3.zero;
        LeftPoint.transform.position -= transform.right;
        RightPoint.transform.SetParent(AllPoints.transform);
        RightPoint.transform.localPosition = Vector3.zero;
        RightPoint.transform.position += transform.right;
    }

    public Transform GetClosestPoint(Transform _closestTo, string _exclude = "None") {
        List<Transform> FoundPoints = new List<Transform>();
        // GetComponentsInChildren includes the container's own Transform, which is removed below
        // along with the excluded name.
        FoundPoints.AddRange(transform.Find("InteractionPoints").GetComponentsInChildren<Transform>());

        foreach (var point in new List<Transform>(FoundPoints)) {
            // The default "None" matches no point, so only the container is removed. At most one
            // of the four points can be excluded, which leaves at least three.
            if (point.name == _exclude) { FoundPoints.Remove(point); }
            if (point.name == "InteractionPoints") { FoundPoints.Remove(point); }
        }

        Vector3 center = _closestTo.position;
        // Squared distances rank points the same way real distances do, without a square root.
        // Because the comparison is strictly less-than, ties go to the earlier point in child
        // order.
        float closestDist = (FoundPoints[0].transform.position - center).sqrMagnitude;

        int pointIndex = 0;
        for (int _point = 0; _point < FoundPoints.Count; _point++) {

            float dist = (FoundPoints[_point].transform.position - center).sqrMagnitude;
            if (dist < closestDist) {
                closestDist = dist;
                pointIndex = _point;
            };
        }
        return FoundPoints[pointIndex].transform;
    }
}
