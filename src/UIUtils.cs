using UnityEngine;

public static class UIUtils
{
    public static GameObject canvas;

    /// <summary>
    /// A new copy of the Resources prefab of that name, under the canvas.
    /// </summary>
    public static GameObject CreateObjectFromPrefab(string name)
    {
        return Object.Instantiate(Resources.Load<GameObject>(name), canvas.transform);
    }

    /// <summary>
    /// A world point in the canvas's own space, the space of its rect.
    /// </summary>
    public static Vector3 WorldToCanvas(this Canvas canvas, Vector3 worldPosition)
    {
        return worldPosition - canvas.transform.position;
    }
}
