/*
 * Turns left clicks into grid coordinates. It subscribes to Inputs' mouse event in Start and
 * unsubscribes on destroy. Each click casts a ray from the main camera, and OnClick is raised only
 * when the ray hits an object named ControlPlane.
 */
using UnityEngine;
using QuadaTix.Framework;
using UnityEngine.EventSystems;

public class MapControl : MonoSingleton<MapControl>
{
    public event OnClickHandler OnClick;
    public delegate void OnClickHandler(Vector2i coor);

    // Use this for initialization
    void Start()
    {
        Inputs.Instance.OnLeftMouseDown += OnLeftMouseDown;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Inputs.Instance.OnLeftMouseDown -= OnLeftMouseDown;
    }

    private void OnLeftMouseDown()
    {
        ScreenToWorld();
    }

    void ScreenToWorld()
    {
        // Clicks over UI elements are ignored.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 2000f) && hit.transform.gameObject.name == "ControlPlane" && OnClick != null)
        {
            Vector3 localPos = hit.point;
            // The hit point is snapped to its grid cell's world position before being turned into
            // a coordinate.
            localPos = MapUtility.Instance.GetGridWorldPos(localPos);
            Vector2i localCoor = MapUtility.Instance.GetGridCoorByWorldPos(localPos);


            Debug.Log("Click grid" + localCoor);
            OnClick(localCoor);
        }
    }
}
