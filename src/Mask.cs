/*
 * Links a holdable mask to the mask view. Picking it up costs one sanity, shows the MaskMode
 * overlay and hides this object's mesh, and putting it down hides the overlay and shows the mesh
 * again. Listeners follow enable and disable, so a disabled mask ignores holdable events.
 */
using UnityEngine;

[RequireComponent(typeof(Holdable))]
public class Mask : MonoBehaviour
{
    private Holdable holdable;

    [field: SerializeField] public GodType GodType { get; private set; }

    private void Awake()
    {
        holdable = GetComponent<Holdable>();
    }

    private void OnEnable()
    {
        holdable.OnPickedUp.AddListener(OnPickedUp);
        holdable.OnDropped.AddListener(OnPutDown);
    }

    private void OnDisable()
    {
        holdable.OnPickedUp.RemoveListener(OnPickedUp);
        holdable.OnDropped.RemoveListener(OnPutDown);
    }

    private void OnPickedUp()
    {
        Player.Instance.Sanity -= 1;
        MaskMode.Instance.Enable();

        GetComponent<MeshRenderer>().enabled = false;
    }

    private void OnPutDown()
    {
        MaskMode.Instance.Disable();

        GetComponent<MeshRenderer>().enabled = true;
    }
}
