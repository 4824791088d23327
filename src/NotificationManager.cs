using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out NotificationArrows that point from the lander toward a target, facing the player's
/// head. Each NotificationType has its own arrow prefab in PrefabManager, named
/// "PfbNotificationArrow" + type (e.g. PfbNotificationArrowDanger), which also sets RangeLimited
/// and the look; a type without one gets a bare arrow made here.
/// </summary>
public class NotificationManager : SingletonMonoBehaviourOnDemand<NotificationManager>
{
    public const string ArrowPrefabPrefix = "PfbNotificationArrow";

    /// <summary>
    /// Drawn over everything by CustomRendererCamera on the meshes of targets marked with
    /// includeChildrenCustomMesh.
    /// </summary>
    public Material HighlightMaterial;

    class Highlight
    {
        public NotificationArrow Arrow;
        public List<CustomRendererMesh> Meshes = new List<CustomRendererMesh>();
    }

    readonly List<Highlight> highlights = new List<Highlight>();

    /// <summary>
    /// target may be null: the arrow then stays where the caller puts it.
    /// destroyAfterMission: the arrow goes on the next drop-off or abort. Otherwise it goes when
    /// the target is destroyed.
    /// enableBounce: near the target the arrow bounces in front of it.
    /// includeChildren: the arrow becomes a child of the target, so it hides, shows and goes with
    /// it; a target that is pooled and announced again on each enable passes false.
    /// includeChildrenCustomMesh: every mesh of the target and its children is also drawn over
    /// everything by CustomRendererCamera for as long as the arrow lives.
    /// </summary>
    public NotificationArrow Notify(Transform target, NotificationType type, bool destroyAfterMission = false, bool enableBounce = false, bool includeChildren = true, bool includeChildrenCustomMesh = false)
    {
        NotificationArrow arrow = SpawnArrow(type);

        Lander lander = TypedObjectTracking<Lander>.Instances.Count > 0 ? TypedObjectTracking<Lander>.Instances[0] : null;
        arrow.Parent = lander != null ? lander.transform : null;
        arrow.Face = FindFace();
        arrow.Tracking = target;
        arrow.EnableBounce = enableBounce;
        arrow.DestroyIfTransformDestroyed = target != null && !destroyAfterMission;
        if (destroyAfterMission)
        {
            arrow.MarkDestroyAfterMission();
        }

        if (target != null && includeChildren)
        {
            arrow.transform.SetParent(target, false);
        }

        if (target != null && includeChildrenCustomMesh)
        {
            var highlight = new Highlight { Arrow = arrow };
            foreach (MeshFilter filter in target.GetComponentsInChildren<MeshFilter>())
            {
                var custom = filter.gameObject.AddComponent<CustomRendererMesh>();
                custom.mesh = filter.sharedMesh;
                custom.meshMaterial = HighlightMaterial;
                highlight.Meshes.Add(custom);
            }
            highlights.Add(highlight);
        }

        return arrow;
    }

    /// <summary>
    /// Takes the highlight meshes off targets whose arrow is gone.
    /// </summary>
    void Update()
    {
        for (int i = highlights.Count - 1; i >= 0; i--)
        {
            if (highlights[i].Arrow != null)
            {
                continue;
            }

            foreach (CustomRendererMesh custom in highlights[i].Meshes)
            {
                if (custom != null)
                {
                    Destroy(custom);
                }
            }
            highlights.RemoveAt(i);
        }
    }

    NotificationArrow SpawnArrow(NotificationType type)
    {
        string name = ArrowPrefabPrefix + type;
        PrefabInfo info = PrefabManager.EnsureInstance().GetInfo(name);
        if (info != null && info.PfbGameObject != null)
        {
            GameObject go = PrefabManager.Instantiate(name, (Transform)null);
            NotificationArrow fromPrefab = go.GetComponent<NotificationArrow>();
            if (fromPrefab != null)
            {
                return fromPrefab;
            }
            Destroy(go);
        }

        // Bare arrow: the root carries the component and its child is the part that moves.
        var root = new GameObject(name);
        var arrow = root.AddComponent<NotificationArrow>();
        arrow.Arrow = new GameObject("Arrow").transform;
        arrow.Arrow.SetParent(root.transform, false);
        return arrow;
    }

    static Transform FindFace()
    {
        if (Player.Instance == null)
        {
            return null;
        }
        if (Player.Instance.head != null)
        {
            return Player.Instance.head;
        }
        return Player.Instance.mainCamera != null ? Player.Instance.mainCamera.transform : null;
    }
}
