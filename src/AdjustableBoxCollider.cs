using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Allows for animated pull and push of the collider while maintaining an edge side-attached to another collider.
/// Requires a BoxCollider with a center at half the length of the box. If the box is attached at its edge at the world center,
/// the center is already correct. But if its edge is attached at 0.1m out from the center, for instance, then the center must be
/// set to 0.05m out.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class AdjustableBoxCollider : MonoBehaviour
{
    /// <summary>
    /// Sizes the collider to a percentage of its initial size. If you need a pull from the zero pivot, set this
    /// percentage to 0.
    /// </summary>
    /// <param name="pivot">0 for the zero pivot, 1 for a pull from the furthest edge. 0 is the default.</param>
    public void AdjustCollider(Vector3 sizePercentageOfInitial, Vector3 pivot)
	{
		BoxCollider bc = MyCollider;
		// Initial size and center are cached on first use, so later calls always scale from the
		// original box, not from an already adjusted one.
		if(!this.initialCenter.HasValue || !this.initialSize.HasValue) {
			CacheInitialValues(bc);
		}

		Vector3 newSize = this.initialSize.Value;
		newSize.Scale(sizePercentageOfInitial);

		// Half the size change. With size 2 scaled by 0.5, outer is -0.5 and inner 0.5; pivot 0
		// shifts the center by -0.5, pivot 1 by +0.5, pivot 0.5 leaves it centered.
		Vector3 outerValues = (newSize - this.initialSize.Value) / 2;
		Vector3 innerValues = -outerValues;

		Vector3 newCenterAdjustment = new Vector3();
		for(int i = 0; i < 3; i++) {
			newCenterAdjustment[i] = Mathf.LerpUnclamped(outerValues[i], innerValues[i], pivot[i]);
		}

		bc.size = newSize;
		bc.center = this.initialCenter.Value + newCenterAdjustment;
	}

	public void UndoColliderAdjustments() {
		BoxCollider bc = MyCollider;
		// With nothing cached yet the box is still at its initial values, so it is only cached.
		if(!this.initialCenter.HasValue || !this.initialSize.HasValue) {
			CacheInitialValues(bc);
			return;
		}

		bc.center = this.initialCenter.Value;
		bc.size = this.initialSize.Value;
	}

	/// <summary>
	/// Call after the box is edited elsewhere so the next adjustment caches the new values.
	/// </summary>
	public void ClearInitialValues() {
		this.initialCenter = null;
		this.initialSize = null;
	}

	private BoxCollider myCollider;
	private Vector3? initialCenter;
	private Vector3? initialSize;
	private BoxCollider MyCollider {
		get {
			if(!myCollider) {
				return myCollider = GetComponent<BoxCollider>();
			}

			return myCollider;
		}
	}

	private void CacheInitialValues(BoxCollider boxCollider) {
		this.initialCenter = boxCollider.center;
		this.initialSize = boxCollider.size;
	}
}
