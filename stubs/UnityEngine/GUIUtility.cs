// Stand-in for the Unity engine: GUIUtility, rotating and scaling GUI.matrix around a pivot.
namespace UnityEngine
{
    public static class GUIUtility
    {
        // As Unity: the pivot is taken out of the open groups, then matrix = T(pivot) * R|S * T(-pivot) * matrix.
        static void AroundPivot(Quaternion rotation, Vector3 scale, Vector2 pivotPoint)
        {
            Vector2 p = GUI.Unclip(pivotPoint);
            Vector3 point = new Vector3(p.x, p.y, 0);
            GUI.matrix = Matrix4x4.TRS(point, rotation, scale) * Matrix4x4.TRS(-point, Quaternion.identity, new Vector3(1, 1, 1)) * GUI.matrix;
        }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            AroundPivot(Quaternion.Euler(0, 0, angle), new Vector3(1, 1, 1), pivotPoint);
        }

        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            AroundPivot(Quaternion.identity, new Vector3(scale.x, scale.y, 1), pivotPoint);
        }
    }
}
